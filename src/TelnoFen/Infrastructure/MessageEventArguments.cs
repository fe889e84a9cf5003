/*
 * Event data that carries one text message, set when it is constructed.
 */
using System;

namespace TelnoFen.Infrastructure
{
    public class MessageEventArguments : EventArgs
    {
        public string Message;

        public MessageEventArguments(string message)
        {
            Message = message;
        }
    }
}
