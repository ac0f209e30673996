/*
 * Raised when a server message cannot be parsed as JSON.
 */
using System;

namespace XSightService.LiveView.Exceptions
{
    public class LvJsonParseError : Exception
    {
        public LvJsonParseError() : base("Unable to parse the JSON message from the server!") { }
    }
}
