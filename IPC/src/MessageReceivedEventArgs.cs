/*
 * Event data that carries one received message as a non-empty string; a null argument throws
 * ArgumentNullException and an empty one throws ArgumentException.
 */
using System;

namespace IPC
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            if (String.IsNullOrEmpty(message))
            {
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }

                throw new ArgumentException("Empty string.", nameof(message));
            }

            this.message = message;
        }

        public string message { get; private set; }
    }
}
