/*
 * Integer flag values 0 and 1, matching IsAllowed on ZipFormat and UpdateZipFormat.
 */
namespace EDefter.Enums
{
    public enum ISALLOWED
    {
        FALSE = 0,
        TRUE = 1
    }
}
