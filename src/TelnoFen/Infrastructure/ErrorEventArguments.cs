/*
 * Event data for a failure: its text and a code, -1 from ZipUtilProgressable's extraction errors.
 */
using System;

namespace TelnoFen.Infrastructure
{
    public class ErrorEventArguments : EventArgs
    {
        public string Message;
        public int ErrorCode;

        public ErrorEventArguments(string message, int errorCode)
        {
            Message = message;
            ErrorCode = errorCode;
        }
    }
}
