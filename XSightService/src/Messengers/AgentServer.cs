/*
 * Holds one agent server endpoint: host, port, priority and an optional certificate, plus
 * per-connection settings for recording messages, a receive timeout and a data link name.
 * FromString parses "host" or "host:port" text into an instance, with port 5493 when no port is
 * given.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace XSightService.Messengers
{
    public class AgentServer
    {
        internal string host { get; set; }
        internal ushort port { get; }
        internal int priority { get; set; }
        internal X509Certificate2 certificate { get; }
        public bool recordMessages { get; set; }
        public int receiveMessageTimeoutMs { get; set; } = 60000;

        public string dataLinkName { get; set; } = $"XSight-{System.Guid.NewGuid()}";

        public AgentServer(string host, ushort port = 5493, int priority = 0, X509Certificate2 certificate = null)
        {
            this.host = host;
            this.port = port;
            this.priority = priority;
            this.certificate = certificate;
        }

        public static AgentServer FromString(string address, int priority)
        {
            if(address.Contains(':'))
            {
                string[] splits = address.Split(':');
                // Only the first two colon-separated parts are used. A port that is not numeric or
                // is above 65535 makes Convert.ToUInt16 throw.
                return new AgentServer( splits[0].Trim(), Convert.ToUInt16(splits[1].Trim()), priority);
            }
            else
            {
                return new AgentServer(address.Trim(),5493, priority);
            }

        }

    }
}
