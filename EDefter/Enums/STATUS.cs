/*
 * Record status flag; ACTIVE is 1, the default StatusId in several models.
 */
namespace EDefter.Enums
{
    public enum STATUS
    {
        ACTIVE = 1,
        INACTIVE = 0
    }
}
