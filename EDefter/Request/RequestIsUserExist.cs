/*
 * Declares an empty request type with no properties or constructor.
 */
namespace EDefter.Request
{
    public class RequestIsUserExist
    {
       
    }
}
