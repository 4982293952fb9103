/*
 * Extends the base response with a path list field that starts empty, not null.
 */
using System.Collections.Generic;
using EDefter.Entities;
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseGetEdefterPathList : ResponseBase
    {
        public List<PathDTO> EdefterPathList = new List<PathDTO>();
    }
}
