using DataStore.Enums;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace XSightService.LiveView.Utils
{
    public static class NetshUtils
    {
        private static Regex SignalRegex()
        {
            // Captures the digits before the first "%" on the first line that starts with
            // "Signal"; for example "Signal : 78%" yields 78.
            return new Regex(@"Signal.*:\s([0-9]+)%");
        }
        private static string GetNetshArgs(NetworkType network)
        {
            return network switch
            {
                NetworkType.Cellular => "mbn show interface",
                NetworkType.Wireless => "wlan show interface",
                _ => ""
            };
        }

        private static Process GetSignalStrengthProcess(NetworkType network)
        {
            return ProcessRunner.GetBackgroundProcess("netsh", GetNetshArgs(network));
        }

        public static int GetSignalStrengthPercentage(NetworkType network)
        {
            using Process p = GetSignalStrengthProcess(network);
            string output = ProcessRunner.Run(p);
            System.Text.RegularExpressions.GroupCollection groups = SignalRegex().Match(output ?? "").Groups;
            System.Text.RegularExpressions.Group group = groups[1];
            // Group 1 is empty when nothing matches, so a missing interface or empty output gives
            // 0 rather than an error.
            if (!string.IsNullOrWhiteSpace(group.Value))
            {
                return Convert.ToInt32(group.Value);
            }

            return 0;
        }
    }   
}
