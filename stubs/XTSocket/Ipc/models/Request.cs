// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): a feature request.
namespace Dratavo.XTSocket.Ipc.models;

/// <summary>
/// value, when it is an index, selects one element of an array feature (one battery of btyInfo);
/// null asks for the whole feature.
/// </summary>
public class Request
{
    public Request(string feature, object? value)
    {
        this.feature = feature;
        this.value = value;
    }

    public string feature { get; }

    public object? value { get; }
}
