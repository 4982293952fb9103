/*
 * Send decision codes 1 to 3, identical to ErrorCodes member for member.
 */
namespace EDefter.Enums
{
    public enum ResultCode
    {
        SENT_BEFORE = 1,
        SEND_AFTER = 2,
        SEND_NOW = 3
    }
}
