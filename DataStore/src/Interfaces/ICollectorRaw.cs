namespace DataStore.Interfaces
{
    /// <summary>
    /// Exposes a row's collection time as a read-only timestamp.
    /// </summary>
    public interface ICollectorRaw
    {
        long time { get; }
    }
}
