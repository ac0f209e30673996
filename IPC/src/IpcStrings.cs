/*
 * Shared string constants: two pipe names, and the keywords that identify kinds of messages sent
 * between the processes.
 */
namespace IPC
{
    public static class IpcStrings
    {
        /// <summary>
        /// Pipe names for the two endpoints; a PipeServer and a PipeClient reach each other only
        /// when both are built with the same name string.
        /// </summary>
        public const string XSIGHT_UI_APP_PIPE = "xsight-ui-application-pipe";
        public const string XSIGHT_NOTIFY_ICON_APP_PIPE = "xsight-notify-icon-app-pipe";

        public const string AGENT_STATUS_REQUEST_MSG = "agent-status";
        public const string CONNECT_MSG = "connect";
        public const string COOK_AND_SEND_MSG = "cook-and-send";
        public const string CHECKIN_MSG = "check-in";
        public const string LIVE_VIEW_MSG = "live-view-msg";
        public const string SET_LOG_LEVEL = "set-log-level"; 
        public const string XTSOCKET_MSG = "xtsocket-msg";
        public const string FOREGROUND_COLLECTION_START = "forground-collection-start";
        public const string FOREGROUND_COLLECTION_STOP = "foreground-collection-stop";
    }
}
