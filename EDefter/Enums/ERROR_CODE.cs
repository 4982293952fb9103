/*
 * Result codes: 0 for success, 1 for a general error, 10 for FILE_DUPLICATE_IN_MERKEZ.
 */
namespace EDefter.Enums
{
    public enum ERROR_CODE
    {
        SUCCESS = 0,
        GENERAL_ERROR = 1,
        FILE_DUPLICATE_IN_MERKEZ = 10
    }
}
