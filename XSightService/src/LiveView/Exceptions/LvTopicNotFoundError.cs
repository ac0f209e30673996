/*
 * Raised when no topic matches the given numeric id.
 */
using System;

namespace XSightService.LiveView.Exceptions
{
    public class LvTopicNotFoundError : Exception
    {
        public LvTopicNotFoundError(int index) : base($"Topic with ID == {index} not found!") { }
    }
}
