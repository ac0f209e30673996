// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): the reply of every call.
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.models;

/// <summary>
/// status is an XTSStatus; value is text: a string feature as itself, any other as its JSON.
/// </summary>
public class XTSResponse
{
    public int status;
    public string? value;

    public string ToJSON() => JsonConvert.SerializeObject(this);
}
