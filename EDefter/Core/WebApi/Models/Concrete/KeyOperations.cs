/*
 * Declares an empty type that has only a parameterless constructor and no other members.
 */
namespace Edefter.Core.WebApi.Models.Concrete
{
    public class KeyOperations
    {
        public KeyOperations()
        {
        }
    }
}
