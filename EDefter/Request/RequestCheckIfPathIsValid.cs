/*
 * Wraps a single path string to be checked for validity.
 */
namespace EDefter.Request
{
    public class RequestCheckIfPathIsValid
    {
        public string Path { get; set; }
    }
}
