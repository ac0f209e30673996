// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): a connection to one socket.
using Dratavo.XTSocket.Ipc.models;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.interfaces;

public interface Ipc
{
    XTSResponse GetSchema();
    XTSResponse Subscribe(List<string> features);
    XTSResponse GetInfo(List<Request> features);
    XTSResponse Init(JObject config);
    Dictionary<string, XTSResponse> RequestData(List<Request> features);
}
