/*
 * Validation flag where VALID is 1 and INVALID is 0, as the integer IsSchValid uses.
 */
namespace EDefter.Enums
{
    public enum SCH
    {
        VALID = 1,
        INVALID = 0 
    }
}
