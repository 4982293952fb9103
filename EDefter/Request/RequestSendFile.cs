/*
 * Pairs a file name with string data; IsAllowed defaults to true.
 */
namespace EDefter.Request
{
    public class RequestSendFile
    {
        public string FileName { get; set; }
        public string Data { get; set; }
        public bool IsAllowed { get; set; } = true;
    }
}
