/*
 * Thin wrapper around the base controller's shared messenger. It connects or disconnects only when
 * the current state requires it, disposes the connection handler and messenger on stop, and sends
 * a blocking config sync request on check-in.
 */
using Newtonsoft.Json;
using XSightService.Configuration.Managers;
using XSightService.Configuration;
using XSightService.Messengers;
using XSightService.Utils;
using DataStore.Utils;

namespace XSightService.Controllers;

public class MessengerController
{
    private const string TAG = "MessengerController";
    private readonly BaseController baseController;

    public MessengerController(BaseController baseController)
    {
        this.baseController = baseController;
    }

    public void Connect()
    {
        Log.D(TAG, "Is connected to server: " + IsConnected());
        if (!IsConnected())
        {
            baseController.messenger?.Connect();
        }
    }

    public void Disconnect()
    {
        if (IsConnected())
        {
            // The null-forgiving access is covered by IsConnected, which returns false when no
            // messenger exists.
            baseController.messenger!.Disconnect();
        }
    }

    public void Stop()
    {
        ConnectionHandler.Dispose();
        baseController.messenger?.Dispose();
    }

    public void CheckIn()
    {
        Log.D(TAG, "CheckIn start");
        // The check-in is skipped entirely when no network is available, and nothing is queued or
        // retried here.
        if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
        {
            return;
        }
        var configSyncRequest = XSightConfigManager.GetConfigSyncRequest();
        baseController.messenger?.SendMessageBlocking(configSyncRequest);
    }

    private bool IsConnected()
    {
        return baseController.messenger?.IsConnected() ?? false;
    }

}
