/// <summary>
/// Return codes held as integer enums. CLIENT_RETURN_CODES and PMT_RETURN_CODES sit outside any
/// namespace, so they are used unqualified. The RalraTec namespace holds smaller enums for card
/// brand, message protocol, message group, service and call direction, data kind, status, response
/// flag and hash algorithm.
/// </summary>
public enum CLIENT_RETURN_CODES
{
    /// <summary>
    /// Codes 1000 to 1028 form one block. Each thousand from 2000 to 7000 starts another block with
    /// numbered follow-ons, for example 5000 then 5001 to 5007.
    /// </summary>
    ERR_SP_EXC = 1000,
    ERR_SP_NOT_EXECUTE = 1001,
    ERR_CLIENT_NOT_FOUND = 1002,
    ERR_CLIENT_MUST_DO_EOD = 1003,
    ERR_CARD_IN_BLACKLIST = 1004,
    ERR_CLIENT_PASSWORD_WRONG = 1005,
    ERR_CLIENT_ROLE_INSUFFICENT = 1006,
    ERR_CLIENT_CONNECTION_INDEX_WRONG = 1007,
    ERR_GENERAL_ERROR = 1008,
    ERR_CLIENT_AUTHENTICATION_FALIED = 1009,
    ERR_CARD_UID_MISMATCH = 1010,
    ERR_TRANSACTION_STEP_MISMATCH = 1011,
    ERR_ISTANBULCARD_SERVICE_FAILED = 1012,
    ERR_INSTRUCTION_AMOUNT_EMPTY = 1013,
    ERR_INSTRUCTION_AMOUNT_TOO_LOW = 1014,
    ERR_INSTRUCTION_AMOUNT_TOO_HIGH = 1015,
    ERR_INSTRUCTION_AMOUNT = 1016,
    ERR_YHS_NOT_FOUND = 1017,
    ERR_END_TXN_NOT_CALL_YHS_TIMEOUT = 1018,
    ERR_CLIENT_IP_FAIL = 1019,
    ERR_CLIENT_BATCH_ID_MISMATCH = 1020,
    ERR_MAX_RECORD_COUNT_IN_FILE = 1021,
    ERR_RECORD_COUNT_MISMATCH = 1022,
    ERR_FILE_SEQ_INCORRECT = 1023,
    ERR_INSTUTIN_BALANCE_INSUFFICIENT = 1024,
    ERR_MAX_CARD_BALANCE = 1025,
    ERR_MIN_CARD_BALANCE = 1026,
    ERR_MIN_INSTRUCTION_EXISTS_BUT_MAX_LIMINT_EXCEEDING = 1027,
    ERR_MIN_INSTRUCTION_EXISTS_BUT_MIN_LIMINT_DECREASING = 1028,
    ERR_SEARCH_CARD_WITH_AUTH_P1 = 2000,
    ERR_AUTH_P1 = 3000,
    ERR_AUTH_P2 = 4000,
    ERR_READ_CARD_RESULT = 5000,
    ERR_VOID_TXN_ID_NOT_FOUND = 5001,
    ERR_VOID_TXN_DIF_BRANCH = 5002,
    ERR_VOID_TXN_AFTER_EOD = 5003,
    ERR_VOID_TXN_FOR_UNSUCCESS_TXN = 5004,
    ERR_VOID_TXN_AMOUNT_MISMATCH = 5005,
    ERR_VOID_TXN_ALREADY_VOID = 5006,
    ERR_VOID_TXN_CAN_NOT_VOID_INSTRUCTION = 5007,
    ERR_WRITECARD = 6000,
    ERR_INSUFFICENT_INSTUTION_BALANCE = 6001,
    ERR_WRITE_CARD_RESULT = 7000,
    ERR_ALREADY_CLOSED_TXN = 7001,
    ERR_ALREADY_EOD_IN_END_TXN = 7002,
    /// <summary>
    /// A second, low-numbered set begins here, with SUCCESS as 0.
    /// </summary>
    SUCCESS = 0,
    GENERAL_ERROR = 1,
    CLIENT_AUTHENTICATION_FALIED = 3,
    DBM_OPERATION_FAILED = 4,
    SEARCH_CARD_UID_FALIED = 20,
    ERR_CARD_BLACKLIST = 21,
    ERR_CARD_UID = 22,
    ERR_AMOUNT = 30,
    ERR_TXN_TYPE = 31,
    ERR_TXN_STEP = 32,
    ERR_CLIENT_INFO = 41,
    ERR_INSTUTION_BALANCE = 70,
    ERR_VOID_TXN_ID = 34,
    ERR_VOID_AMOUNT = 33,
    MAKE_EOD = 50,
    ERR_SUPPPORTED_KDVLIST_NOT_FOUND = 51,
    ERR_BRABETIA_COMMUNITATION_ERROR = 52,
    ERR_CARD_ISNOT_ACTIVE = 53,
    ERR_CARD_BALANCE_NOT_ENOUGH = 54,
    ERR_CARD_PIN_FORMAT_WRONG = 55,
    ERR_CARD_PIN_INCORRECT = 56,
    ERR_ACCOUNT_SERVICE_COMMUNITATION_ERROR = 57,
    ERR_TRANSACTION_NOT_FOUND = 58,
    ERR_TRANSACTION_NOT_VALID = 59,
    ERR_ALREADY_DONE_REFOUND_TXN = 60,
    ERR_TERMINAL_STATU_NOTIFICATION = 61,
    /// <summary>
    /// EOD_ERROR, BATCH_NOT_FOUND and BATCH_ALREADY_USED reuse the values 1, 3 and 4 of
    /// GENERAL_ERROR, CLIENT_AUTHENTICATION_FALIED and DBM_OPERATION_FAILED. A number cast to this
    /// enum cannot tell these apart, and ToString may return either name.
    /// </summary>
    EOD_ERROR = 1,
    BATCH_NOT_FOUND = 3,
    BATCH_ALREADY_USED = 4,
    BATCH_UPLOAD_REQUIRED = 2
}


/// <summary>
/// Small values are general failures. The 1000s are switch-service errors, 2000 and 2100/2101 are
/// core-service and SQR errors, and the 3000s are database and stored-procedure failures.
/// DBM_OPERATION_FAILED is 3000 here but 4 in CLIENT_RETURN_CODES, so the same name gives different
/// numbers.
/// </summary>
public enum PMT_RETURN_CODES
{
    SUCCESS = 0,

    GENERAL_ERROR = 1,
    HASH_FAILED = 2,
    COMUNICATION_PROBLEM = 3,
    COMUNICATION_ERR = 4,
    SQR_EXPIRED = 5,
    SQR_INVALID = 6,
    TERMINAL_FAILED = 17,
    TERMINAL_COMMUNICATION_FAILED = 18,

    ERR_SWTCH_SVC_INPUT_INVALID = 1000,
    ERR_SWTCH_SVC_CORE_COMMUNICATION_ERROR = 1001,
    ERR_SWTCH_SVC_EXC = 1002,
    ERR_SWTCH_SVC_ZENROREN_MOBILE_COMMUNICATION_ERROR = 1003,

    ERR_CORE_SVC_EXC = 2000,

    DBM_OPERATION_FAILED = 3000,
    DBM_SP_OPERATION_FAILED = 3001,

    INVALID_SQR = 2100,
    EXPIRED_SQR = 2101,

    SP_OPERATION_FAILED = 3010,
}

namespace RalraTec
{

    /// <summary>
    /// BRAND and MSG_PROTOCOL are numbered implicitly from 0, so VISA and TCP are their default
    /// values.
    /// </summary>
    public enum BRAND
    {
        VISA,
        MASTERCARD,
        TROY
    }

    public enum MSG_PROTOCOL
    {
        TCP,
        MSMQ,
        WCF
    }


    /// <summary>
    /// NoGroup is 0 and so is the default value; SQR is listed first but numbered 10.
    /// </summary>
    public enum MessageGroup
    {
        SQR = 10,
        NoGroup = 0,
        InitHCE = 1,
        InitCard = 2,
        DeleteCard = 3,
        DeleteHCE = 4,
        Eligibility = 5,
        GetAllCards = 6,
        BlockCard = 7,
        ReplenishToken = 8,
    }
    /// <summary>
    /// ServiceType, CallDirection, InputOutputType and OperationStatus start at 1. An unset field
    /// of these types holds 0, which matches no member.
    /// </summary>
    public enum ServiceType
    {
        Switch = 1,
        Core = 2
    }

    public enum CallDirection
    {
        Client2Switch = 1,
        Switch2Core = 2,
        Core2Switch = 3,
        Switch2Client = 4
    }

    public enum InputOutputType
    {
        Input = 1,
        InnerData = 2,
        Output = 3
    }

    public enum OperationStatus
    {
        Normal = 1,
        Failed = 2
    }
    /// <summary>
    /// Members are numbered implicitly 0 to 2, making P_NON the default.
    /// </summary>
    public enum RESP
    {
        P_NON,
        P_OKK,
        P_NOK
    }

    /// <summary>
    /// SHA256 and SHA512 follow SHA1 as 2 and 3, and 0 names no algorithm.
    /// </summary>
    public enum HASH_TYPES
    {
        SHA1 = 1,
        SHA256,
        SHA512
    }
}
