using System;

namespace DatabaseLibrary
{
    public enum DB_EXCEPTIONS
    {
        UnknownException,
        LostConnectionException
    }

    /// <summary>
    /// A database error with the server's or client library's error code.
    /// </summary>
    public class FenvitoException : Exception
    {
        public FenvitoException(string Message, int ErrorCode, DB_EXCEPTIONS ExceptionType)
            : base(Message)
        {
            this.ErrorCode = ErrorCode;
            this.ExceptionType = ExceptionType;
        }

        public int ErrorCode { get; private set; }
        public DB_EXCEPTIONS ExceptionType { get; private set; }
    }
}
