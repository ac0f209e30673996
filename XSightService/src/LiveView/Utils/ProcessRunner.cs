using System.Diagnostics;

namespace XSightService.LiveView.Utils
{
    public static class ProcessRunner
    {
        public static  Process GetBackgroundProcess(string executable, string args) 
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                Arguments = args,
                FileName = executable, 
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
            };
            return new Process { StartInfo = startInfo };
        }
        
        /// <summary>
        /// Starts the process, waits for it to exit, then returns everything it wrote to standard
        /// output.
        /// </summary>
        public static string Run(Process process)
        {
            process.Start();
            process.WaitForExit();
            return process.StandardOutput.ReadToEnd();
        }
    }
}
