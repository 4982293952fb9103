/*
 * Holds an empty class with no members.
 */
namespace EDefterUpdater.Operations
{
    public class DbManagement
    {
    }
}
