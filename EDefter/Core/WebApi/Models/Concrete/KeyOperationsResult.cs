/*
 * Carries an integer error code together with a text error message.
 */
namespace Edefter.Core.WebApi.Models.Concrete
{
    public class KeyOperationsResult
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
