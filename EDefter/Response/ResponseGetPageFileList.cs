/*
 * Extends the base response with a list of files and a separate total count.
 */
using EDefter.Model;
using RalraTec.BaseEntities;
using System.Collections.Generic;

namespace EDefter.Response
{
    public class ResponseGetPageFileList : ResponseBase
    {
        public List<ReadyHostEdefter> FileList { get; set; }
        public int TotalCount { get; set; }
    }
}
