/*
 * Selects one page of files by page size and page index.
 */
namespace EDefter.Request
{
    public class RequestGetPageFileList
    {
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
    }
}
