/*
 * A two-state flag with FALSE as 0 and TRUE as 1.
 */
namespace EDefter.Enums
{
    public enum IS_VALIDATION_SCH_DONE
    {
        FALSE = 0,
        TRUE = 1
    }
}
