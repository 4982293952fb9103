/*
 * Selects one page of queue log entries by page size and page index.
 */
namespace EDefter.Request
{
    public class RequestGetQueueLogList
    {
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
    }
}
