/*
 * Callback contract for incoming communication: config syncs, collection requests, the status of a
 * cooked-message send, connection changes and live view messages.
 */
using XSightService.Configuration.Models;
using XSightService.LiveView.Messages;
using XSightService.Model;

namespace XSightService.Interfaces;

public interface IReceiver {
    void OnXSightConfigReceive(ConfigSyncMsg msg);
    void OnCollectionReceive(CollectionMsg msg);
    void OnCookedMsgResponseStatus(int status);
    void OnCommConnected(bool isAuthenticated);
    void OnCommDisconnected();
    void OnLvMessageReceive(LvMessage lvMessage);
}
