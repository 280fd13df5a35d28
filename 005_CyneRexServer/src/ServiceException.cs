/*
 * Carries a server error code beside the message; deriving from InvalidOperationException lets
 * handlers for that type catch it as well.
 */
using System;

namespace CyneRex.Server
{
    public class ServiceException : InvalidOperationException
    {
        public string ErrorCode { get; }

        public ServiceException(string message)
            : this(message, null, null)
        { }

        public ServiceException(string message, string? errorCode)
            : this(message, errorCode, null)
        { }

        public ServiceException(string message, string? errorCode, Exception? innerException)
            : base(message, innerException)
        {
            // A null code becomes UNKNOWN_ERROR, so ErrorCode is never null.
            ErrorCode = errorCode ?? "UNKNOWN_ERROR";
        }
    }
}
