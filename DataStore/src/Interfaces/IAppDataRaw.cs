/*
 * Gives access to an app row's appId without depending on its concrete type.
 */
namespace DataStore.Interfaces
{
    public interface IAppDataRaw
    {
        string appId { get; }
    }
}
