/*
 * Signals a failed database migration; its message is the fixed MSG text, then a space, then the
 * caller's detail.
 */
using System;

namespace DataStore.Exceptions
{
    public class XSightAgentDatabaseMigrateException : Exception
    {
        private const string MSG = "Could not migrate XAG database to the latest version.";

        public XSightAgentDatabaseMigrateException(string message) : base($"{MSG} {message}")
        {
        }
    }
}
