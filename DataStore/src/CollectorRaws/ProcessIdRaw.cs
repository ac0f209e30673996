namespace DataStore.CollectorRaws
{
    /// <summary>
    /// JSON sent by the notify-icon app when a process comes to the foreground. The collector
    /// resolves processId to the app and stores it with time as a ForegroundApplicationRaw.
    /// </summary>
    public class ProcessIdRaw
    {
        public int processId { get; set; }
        public long time { get; set; }
    }
}
