/*
 * Declares an empty request type with no members at all.
 */
namespace EDefter.Request
{
    public class RequestRunProcess
    {
    }
}
