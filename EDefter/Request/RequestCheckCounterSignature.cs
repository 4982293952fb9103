/*
 * Names a file with its counter signature text; IsAllowed defaults to true.
 */
namespace EDefter.Request
{
    public class RequestCheckCounterSignature 
    {
        public string FileName { get; set; }
        public string CounterSignature { get; set; }
        public bool IsAllowed { get; set; } = true;
    }
}
