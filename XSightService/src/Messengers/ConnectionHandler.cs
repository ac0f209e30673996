/*
 * Keeps a process-wide map from "host:port" server addresses to priorities and connects a
 * CommClient to the first server that accepts. Both SetServerList overloads merge into the map and
 * add port 5493 when none is given; entries are never removed. Connect turns the map into
 * AgentServer objects sorted by ascending priority and tries each in turn. It records the address
 * that succeeds, or calls the caller's reconnect handler once all have failed.
 */
using DataStore.Utils;
using Dratavo.Comm.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using XSightService.Messengers.Interfaces;
using XSightService.Utils;
using static XSightService.Utils.Util;

namespace XSightService.Messengers
{
    public class ConnectionHandler
    {
        private const string TAG = nameof(ConnectionHandler);

        /// <summary>
        /// Every key includes a port; servers with lower values are tried first.
        /// </summary>
        private Dictionary<string,int> priorityServerMap = new Dictionary<string,int>();
        private static readonly object LOCK_OBJECT = new object();
        private static ConnectionHandler connectHandler;
        private const int SERVER_PORT = 5493;
        public static ConnectionHandler instance
        {
            get
            {
                // The lock makes concurrent first callers share a single instance.
                lock (LOCK_OBJECT)
                {
                    if (connectHandler == null)
                    {
                        connectHandler = new ConnectionHandler();
                    }

                    return connectHandler;
                }
            }
        }

        public void SetServerList(Dictionary<string, int> newServerMap)
        {
            foreach (var serverAddress in newServerMap.Keys)
            {
                Log.I(TAG, $"adding server: {serverAddress.Trim()} with prio: {newServerMap[serverAddress]}");
                if (serverAddress.Contains(':'))
                {
                    // Keys that already have a port are stored as given, without trimming;
                    // FromString trims the parts later.
                    priorityServerMap[serverAddress] = newServerMap[serverAddress];
                }
                else
                {
                    priorityServerMap[$"{serverAddress.Trim()}:{SERVER_PORT}"] = newServerMap[serverAddress];
                }
            }
        }
        public void SetServerList(List<string> newServerList)
        {
            
            foreach (var serverAddress in newServerList)
            {
                Log.I(TAG, $"adding server: {serverAddress.Trim()} with prio: {0}");
                if (serverAddress.Contains(':'))
                {
                    priorityServerMap[serverAddress] = 0;
                }
                else
                {
                    priorityServerMap[$"{serverAddress.Trim()}:{SERVER_PORT}"] = 0;
                }
            }
        }

        public void Connect(CommClient commClient, ICommReconnect commReconnectHandler)
        {
            // With an empty map no attempt is made and the reconnect handler is not called.
            var servers = GetServersByPriority();
        
            foreach(var agentServer in servers)
            {
                string hostPort = agentServer.host + ":" + agentServer.port;
                Log.D(TAG, "Attempt connecting to: " + hostPort);
                if (TryConnect(commClient, agentServer))
                {
                    Log.D(TAG, "Connected to server: " + hostPort);
                    DbUtil.SetConnectedXasServer(hostPort);
                    break;
                }
                else
                {
                    Log.D(TAG, "unable to connect to :" + hostPort);
                    // Compares by reference against the last list element, so the handler runs
                    // once, after the final failure.
                    if (agentServer == servers.Last())
                    {
                        commReconnectHandler.HandleCommReconnect();
                    }
                }
            }
        }

        private List<AgentServer> GetServersByPriority()
        {
            List<AgentServer> agentServers = new List<AgentServer>();
            foreach (var pair in priorityServerMap)
            {
                var server = AgentServer.FromString(pair.Key, pair.Value);
                agentServers.Add(server);
            }
            // OrderBy is stable, so servers with equal priority keep the map's enumeration order.
            return agentServers.OrderBy(s => s.priority).ToList();
        }

        static bool TryConnect(CommClient commClient, AgentServer agentServer)
        {
           return commClient.Connect(agentServer.host, agentServer.port, null);
        }


        public static void Dispose()
        {
            connectHandler = null;
        }
    }
}
