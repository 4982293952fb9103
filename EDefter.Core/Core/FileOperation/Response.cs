/*
 * Response holds an error code and description as public fields that default to 0 and "".
 */
namespace Edefter.Core.FileOperation
{
   public class Response
    {
        public int ErrorCode = 0;
        public string ErrorDescription = "";
    }
}
