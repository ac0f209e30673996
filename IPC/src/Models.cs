/*
 * Plain data classes for the messages exchanged over the pipes; only AgentCommand has logic,
 * formatting and parsing a space-separated command line. The others hold settable properties and
 * nest: AgentStatusMsg holds SocketDetails, each with its SmartBatteryDetails; XtSocketMsg holds
 * BatteryMsg entries; LiveViewUiMsg holds SessionDetails. Most strings and collections start empty
 * rather than null, so a freshly built object can be read without null checks, though setters
 * still accept null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IPC.Models;

namespace IPC
{
    /// <summary>
    /// A command word followed by zero or more parameters, kept as separate strings so it can be
    /// built, turned into a single line and parsed back.
    /// </summary>
    public class AgentCommand
    {
        public AgentCommand(string cmd)
        {
            command = cmd;
        }

        private const char STRING_SEPARATOR = ' ';

        public string command { get; set; }
        public List<string> parameters { get; set; } = new List<string>();

        /// <summary>
        /// Joins the command and each parameter with one space: command "connect" with parameters
        /// "a" and "b" yields "connect a b"; a parameter that contains a space does not come back
        /// intact through Parse.
        /// </summary>
        public override string ToString()
        {
            StringBuilder commandBuilder = new StringBuilder();
            commandBuilder.Append(command);

            foreach (var parameter in parameters)
            {
                commandBuilder.Append(STRING_SEPARATOR);
                commandBuilder.Append(parameter);
            }

            return commandBuilder.ToString();
        }

        /// <summary>
        /// Splits on every single space, so "set-log-level 3" gives command "set-log-level" and
        /// parameters ["3"]. Two adjacent spaces produce an empty parameter, an empty input gives
        /// an empty command with no parameters, and a null input throws when Split is called on it.
        /// </summary>
        public static AgentCommand Parse(string cmd)
        {
            var tokens = cmd.Split(STRING_SEPARATOR);
            AgentCommand command = new AgentCommand(tokens[0]);

            for (int i = 1; i < tokens.Length; i++)
            {
                command.parameters.Add(tokens[i]);
            }

            return command;
        }
    }
    /// <summary>
    /// Status snapshot of the agent; every string defaults to empty and every list to an empty
    /// list, while the numeric and boolean fields default to 0 and false.
    /// </summary>
    public class AgentStatusMsg
    {
        public string connection { get; set; } = string.Empty;
        public string agentVersion { get; set; } = string.Empty;
        public string socketVersion { get; set; } = string.Empty;
        public string osVersion { get; set; } = string.Empty;
        public string deviceId { get; set; } = string.Empty;
        public string mcDeviceName { get; set; } = string.Empty;
        public string xsightServerAddress { get; set; } = string.Empty;
        public string xsightConnectedServer { get; set; } = string.Empty;
        public string xsightProfileName { get; set; } = string.Empty;
        public string deliverySource { get; set; } = string.Empty;
        public string lastUpload { get; set; } = string.Empty;
        public string nextUpload { get; set; } = string.Empty;
        public string cookFrom { get; set; } = string.Empty;
        public string lastCollection { get; set; } = string.Empty;
        public string nextCollectionTime { get; set; } = string.Empty;
        public string deliveryStartTime { get; set; } = string.Empty;
        public string deliveryWindowSize { get; set; } = string.Empty;
        public string collectorPeriod { get; set; } = string.Empty;
        public IList<string> activeCollectors { get; set; } = new List<string>();
        public string cookerPeriod { get; set; } = string.Empty;
        public IList<string> activeCookers { get; set; } = new List<string>();
        public string cookStatus { get; set; } = string.Empty;
        public IList<string> activeWatchList { get; set; } = new List<string>();
        public bool isConnected { get; set; }
        public bool isAuthenticated { get; set; }
        public int batteryCapacity { get; set; }
        public int dbSize { get; set; }
        public int appStrgThreshold { get; set; }
        public IList<SocketDetails> socketList { get; set; } = new List<SocketDetails>();
    }
    public class BatteryMsg
    {
        public string id { get; set; } = string.Empty;
        public string deviceModel { get; set; } = string.Empty;
        public string deviceManufacturer { get; set; } = string.Empty;
        public string serialNo { get; set; } = string.Empty;
        public string mfd { get; set; } = string.Empty;
        public string partNo { get; set; } = string.Empty;

        /// <summary>
        /// Integer readings default to -1 rather than 0, so a consumer can tell a field that was
        /// never filled in from a real reading of zero.
        /// </summary>
        public int health { get; set; } = -1;
        public int cycleCount { get; set; } = -1;
        public int ratedCapacity { get; set; } = -1;
        public int currCapacity { get; set; } = -1;
        public int currCharge { get; set; } = -1;
        public int level { get; set; } = -1;

        public bool isAuthenticated { get; set; }
    }
    public class LiveViewUiMsg
    {
        /// <summary>
        /// Get-only list: callers add sessions to the existing list and cannot replace it.
        /// </summary>
        public List<SessionDetails> sessionsDetails { get; } = new List<SessionDetails>();
    }
}

namespace IPC.Models
{
    /// <summary>
    /// Name, Status and the topic counts are init-only and so are fixed once the object is built,
    /// while Id and StartTime can still change; Name, Status and StartTime have no default and stay
    /// null unless set.
    /// </summary>
    public class SessionDetails
    {
        public string Name { get; init; }
        public int Id { get; set; }
        public string Status { get; init; }
        public string StartTime { get; set; }
        public int StdTopics { get; init; }
        public int CustomTopics { get; init; }
    }

    public class SmartBatteryDetails
    {
        public string batteryID { get; set; } = string.Empty;
        public int ratedCapacity { get; set; }
        public string manufacturer { get; set; } = string.Empty;
        public string partNumber { get; set; } = string.Empty;
        public string manufacturerDate { get; set; } = string.Empty;
        public string firstUseDate { get; set; } = string.Empty;
        public string config { get; set; } = string.Empty;
    }
    /// <summary>
    /// One socket entry of AgentStatusMsg.socketList, with the smart batteries found in it.
    /// </summary>
    public class SocketDetails
    {
        public string socketName { get; set; } = string.Empty;
        public string socketId { get; set; } = string.Empty;
        public List<SmartBatteryDetails> smartBatteryList { get; set; } = new List<SmartBatteryDetails>();
    }
}

namespace IPC
{
    /// <summary>
    /// Battery readings grouped under one message; starts with an empty list.
    /// </summary>
    public class XtSocketMsg
    {
        public List<BatteryMsg> batteryDetails { get; set; } = new List<BatteryMsg>();
    }
}
