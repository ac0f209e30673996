namespace DataStore.CollectorRaws
{
    /// <summary>
    /// Connection type of an app-usage record as sent to the server (one byte). Add new members
    /// at the end.
    /// </summary>
    public enum ConnectionType
    {
        Wifi,
        MobileData,
        Roaming,
        Others
    }
}
