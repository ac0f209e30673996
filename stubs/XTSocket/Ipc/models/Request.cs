// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): a feature request.
namespace Dratavo.XTSocket.Ipc.models;

/// <summary>
/// Asks for a whole feature; the callers pass no value.
/// </summary>
public class Request
{
    public Request(string feature, object? value)
    {
        this.feature = feature;
    }

    public string feature { get; }
}
