/*
 * Extends the base response with a total count and a queue log list starting empty.
 */
using RalraTec.BaseEntities;
using System.Collections.Generic;
using EDefter.Model;

namespace EDefter.Response
{
    public class ResponseGetQueueLogList : ResponseBase
    {
        public int TotalCount { get; set; }
        public List<QueueLog> QueueLogList = new List<QueueLog>();
    }
}
