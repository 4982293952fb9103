/*
 * Extends the base response with a total count and a data list that starts empty.
 */
using System.Collections.Generic;
using EDefter.Entities;
using RalraTec.BaseEntities;

namespace EDefter.Response
{
    public class ResponseGetEdefterList : ResponseBase
    {
        public int TotalCount { get; set; }
        public List<EdefterObj> Data = new List<EdefterObj>();
    }
}
