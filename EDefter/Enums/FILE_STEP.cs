/*
 * Step ids: 0 to 6 follow a file from pipeline start through queueing, the lock check,
 * compression, encryption and the CRC check to sending, while ids from 20 up mark delays,
 * restrictions, failures at those stages and files sent before.
 */
namespace EDefter.Enums
{
    public enum FILE_STEP
    {
        File_Sending_Pipeline_Started = 0,
        File_Queued = 1,
        File_Not_locked = 2,
        File_Compressed = 3,
        File_Encrypted = 4,
        File_CRC_Controlled = 5,
        File_Sent = 6,

        File_Delayed = 20,
        File_Restricted = 21,
        File_Locked = 22,
        File_Compress_Fail = 23,
        File_Extract_Fail = 24,
        File_Encryption_Fail = 25,
        File_CRC_Control_Fail = 26,
        File_Sent_Error = 27,
        File_SessionKey_Failed = 30,
        File_Sent_Before = 31

    }
}
