/*
 * A second two-state flag, also with FALSE as 0 and TRUE as 1.
 */
namespace EDefter.Enums
{
    public enum IS_VALID_SCH
    {
        FALSE = 0,
        TRUE = 1
    }
}
