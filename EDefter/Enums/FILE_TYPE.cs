/*
 * File kinds numbered 0 to 4, with UNDEFINED at 3 between the berat kinds.
 */
namespace EDefter.Enums
{
    public enum FILE_TYPE
    {
        EDEFTER = 0,
        BERAT = 1,
        ONAYLI_BERAT = 2,
        UNDEFINED = 3,
        ONAYLI_BERAT_GIB = 4
    }
}
