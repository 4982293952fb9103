/*
 * Extends the base response with a zip format list that starts null.
 */
using EDefter.Model;
using RalraTec.BaseEntities;
using System.Collections.Generic;

namespace EDefter.Response
{
    public class ResponseGetZipFormatList : ResponseBase
    {
        public List<ZipFormat> zipFormatList { get; set; }
    }
}
