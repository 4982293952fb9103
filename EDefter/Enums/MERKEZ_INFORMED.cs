/*
 * Values 0 and 1 for the integer IsMerkezInformed fields.
 */
namespace EDefter.Enums
{
    public enum MERKEZ_INFORMED
    {
        FALSE = 0,
        TRUE = 1
    }
}
