using System;
using System.IO;
using System.IO.Compression;
using DataStore.Constants;
using DataStore.Utils;
using IPC;
using Newtonsoft.Json;
using Renci.SshNet;

namespace XSightUI.Utils
{
    /// <summary>
    /// Puts the agent's and the apps' log files, with the agent status, into one zip: saved to
    /// Downloads, or sent to the support SFTP server.
    /// </summary>
    public class Reporter
    {
        private const string TAG = "Reporter";
        private const string STATUS_FILE = "AgentStatus.json";

        private readonly AgentStatusMsg statusMsg;
        private string? zipPath;

        public Reporter(AgentStatusMsg statusMsg)
        {
            this.statusMsg = statusMsg;
        }

        /// <summary>
        /// Null until SaveDebugLogs has succeeded.
        /// </summary>
        public string? GetZipPath()
        {
            return zipPath;
        }

        public bool SaveDebugLogs()
        {
            try
            {
                // zipPath is set only once CreateZip returns, so a failed save leaves the earlier
                // value.
                zipPath = CreateZip(Util.GetDownloadsFilePath(GetZipName()));
                Log.D(TAG, "Debug logs saved: " + zipPath);
                return true;
            }
            catch (Exception e)
            {
                Log.E(TAG, "Debug logs not saved: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The zip is made in the temp folder and deleted once sent. Failures are only logged.
        /// </summary>
        public void SendDebugLogs()
        {
            string path = Path.Combine(Path.GetTempPath(), GetZipName());
            try
            {
                CreateZip(path);
                // SFTP paths take '/', whatever the local separator.
                string remoteDirectory = Constant.SFTP_HOME.Replace('\\', '/');

                // Disposing the client closes the connection even when the upload throws;
                // Disconnect runs only on success.
                using var sftpClient = new SftpClient(Constant.SFTP_HOST, Constant.SFTP_USERNAME, Constant.SFTP_PASSWORD);
                sftpClient.Connect();
                CreateRemoteDirectory(sftpClient, remoteDirectory);
                using (var zipStream = File.OpenRead(path))
                {
                    sftpClient.UploadFile(zipStream, remoteDirectory + "/" + Path.GetFileName(path));
                }
                sftpClient.Disconnect();
                Log.D(TAG, "Debug logs sent: " + Path.GetFileName(path));
            }
            catch (Exception e)
            {
                Log.E(TAG, "Debug logs not sent: " + e.Message);
            }
            finally
            {
                // Runs even when CreateZip failed; File.Delete does nothing for a missing file.
                File.Delete(path);
            }
        }

        private static void CreateRemoteDirectory(SftpClient sftpClient, string remoteDirectory)
        {
            string directory = "";
            // One level is made per call, parent first, and empty parts from doubled slashes are
            // skipped. A leading '/' is dropped, so the directories are made relative to the login
            // directory.
            foreach (var part in remoteDirectory.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                directory = directory.Length == 0 ? part : directory + "/" + part;
                if (!sftpClient.Exists(directory))
                {
                    sftpClient.CreateDirectory(directory);
                }
            }
        }

        private string GetZipName()
        {
            // Falls back to the machine name, so the file name never has an empty device part.
            string device = string.IsNullOrEmpty(statusMsg.deviceId) ? Environment.MachineName : statusMsg.deviceId;
            return $"XSightLogs_{device}_{DateTime.Now.ToString(Constant.MISC_DATE_FORMAT)}.zip";
        }

        private string CreateZip(string path)
        {
            // Create mode opens with CreateNew, so a file already at this path makes it throw.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var logFile in Directory.GetFiles(Constant.PATH_LOG))
                {
                    // The log files are still open in their writers, so they are read with sharing.
                    using var source = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    // The entry stream must close before the next CreateEntry, as Create mode
                    // allows only one open entry at a time.
                    using var entry = zip.CreateEntry(Path.GetFileName(logFile)).Open();
                    source.CopyTo(entry);
                }

                // The writer is disposed before the archive, so the status entry is flushed into
                // the zip.
                using var writer = new StreamWriter(zip.CreateEntry(STATUS_FILE).Open());
                writer.Write(JsonConvert.SerializeObject(statusMsg, Formatting.Indented));
            }
            return path;
        }
    }
}
