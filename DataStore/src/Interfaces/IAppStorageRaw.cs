namespace DataStore.Interfaces
{
    /// <summary>
    /// Exposes the app, data and cache storage figures of a row for reading and writing. External
    /// storage is not included.
    /// </summary>
    public interface IAppStorageRaw
    {
        long appStorageUse { get; set; }
        long dataStorageUse { get; set; }
        long cacheStorageUse { get; set; }
    }
}
