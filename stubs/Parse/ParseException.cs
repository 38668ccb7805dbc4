// Stand-in for the Parse SDK's ParseException: the error the in-process Parse replacement reports.
using System;

namespace Parse
{
    /// <summary>
    /// The error type of this in-process replacement; its ErrorCode enum lists only some of the
    /// Parse SDK's codes, while the real enum has many more.
    /// </summary>
    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            InternalServerError = 1,
            ConnectionFailed = 100,
            ObjectNotFound = 101,
            InvalidQuery = 102,
            MissingObjectId = 104,
            IncorrectType = 111,
            OperationForbidden = 119,
            ScriptFailed = 141,
            ValidationFailed = 142,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202,
            SessionMissing = 206,
            MustCreateUserThroughSignup = 207,
            InvalidSessionToken = 209
        }

        public ParseException(ErrorCode code, string message, Exception cause = null)
            : base(message, cause)
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }
}
