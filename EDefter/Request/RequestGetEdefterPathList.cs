/*
 * Declares an empty type that has only a parameterless constructor.
 */
namespace EDefter.Request
{
    public class RequestGetEdefterPathList
    {
        public RequestGetEdefterPathList()
        {
        }
    }
}
