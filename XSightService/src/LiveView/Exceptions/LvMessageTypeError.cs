/*
 * Raised for an unsupported LiveView message type, and the message echoes the type text.
 */
using System;

namespace XSightService.LiveView.Exceptions
{
    public class LvMessageTypeError : Exception
    {
        public LvMessageTypeError(string message) : base($"Message {message} is not supported in LV!")
        {
        }
    }
}
