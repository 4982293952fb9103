/*
 * File lifecycle states numbered 0 to 8; the QueueLog default FileStatusId of 1 equals QUEUED.
 */
namespace EDefter.Enums
{
    public enum FILE_STATUS
    {
        SENT = 0,
        QUEUED = 1,
        PROCESSING_ERROR = 2,
        MERKEZ_INFORMED = 3,
        DELETED = 4,
        ADD_TO_QUEUE_ERROR = 5,
        IN_PROGRESS = 6,
        FILE_ERROR = 7,
        MERKEZ_ERROR_HANDLING = 8
    }
}
