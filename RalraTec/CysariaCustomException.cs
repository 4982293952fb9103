/*
 * Exception that carries a CLIENT_RETURN_CODES value next to its message, both set once in the
 * constructor.
 */
namespace RalraTec
{
    using System;

    public class CysariaCustomException : Exception
    {
        public CLIENT_RETURN_CODES ErrorCode { get; set; }

        public CysariaCustomException(CLIENT_RETURN_CODES _errorCode, string _message)
            : base(_message)
        {
            this.ErrorCode = _errorCode;
        }
    }
}
