/*
 * Integer-backed boolean, with FALSE as 0 and TRUE as 1.
 */
namespace EDefter.Enums
{
    public enum BOOL
    {
        FALSE = 0,
        TRUE = 1
    }
}
