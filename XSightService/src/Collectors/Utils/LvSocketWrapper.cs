using Dratavo.XTSocket.Error;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using XSightService.LiveView.Models;

namespace XSightService.Collectors.Utils;

/// <summary>
/// A short-lived XTSocket connection for Live View custom topics: connect to one provider and read
/// a list of keys.
/// </summary>
public class LvSocketWrapper
{
    private readonly string progId;
    private Ipc? ipc;

    public LvSocketWrapper(string progId)
    {
        this.progId = progId;
    }

    public bool Connect()
    {
        ipc = Dratavo.XTSocket.Ipc.controller.XTSocket.Connect(progId);
        return ipc != null;
    }

    /// <summary>
    /// Keyed by the requested key: the provider's value, or an LvError when that key failed. The
    /// whole result is an LvError when the provider returns nothing.
    /// </summary>
    public object RequestData(List<Request> requests)
    {
        var responses = ipc?.RequestData(requests);
        if (responses == null) return new LvError(LvError.ERROR_FAILED_TO_COLLECT);

        return responses.ToDictionary(
            it => it.Key,
            it => it.Value != null && XTSStatusMethods.Is(it.Value.status, XTSStatus.SUCCESS)
                ? (object)(it.Value.value ?? "")
                : new LvError(LvError.ERROR_FAILED_TO_COLLECT));
    }
}
