namespace DataStore.Interfaces
{
    /// <summary>
    /// Exposes a row's integer Id for reading only, while implementers decide how Id is set.
    /// </summary>
    public interface ITableRaw
    {
        int Id { get; }
    }
}
