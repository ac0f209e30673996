using DataStore.CollectorRaws;
using DataStore.Utils;
using IPC;
using XSightService.Configuration.Models;
using XSightService.LiveView.Messages;
using XSightService.Messengers.Messages;
using XSightService.Messengers.models;
using XSightService.Model;

namespace XSightService.Managers;

/// <summary>
/// In-process hub: Post raises the event of the message's runtime type on the caller's thread.
/// A message of a type with no event is logged and dropped.
/// </summary>
public static class EventBus
{
    private const string TAG = nameof(EventBus);

    /// <summary>
    /// The events are static, so every subscriber stays referenced until it unsubscribes.
    /// </summary>
    public static event EventHandler<AgentStatusMsg>? AgentStatusChangeReceivers;
    public static event EventHandler<LiveViewUiMsg>? LiveViewMsgChangeReceivers;
    public static event EventHandler<CommStatusMsg>? CommStatusReceivers;
    public static event EventHandler<CollectionMsg>? CollectionMsgReceivers;
    public static event EventHandler<ConfigSyncMsg>? ConfigSyncMsgReceivers;
    public static event EventHandler<CookedDataMsg>? CookedMsgResponseReceivers;
    public static event EventHandler<LvMessage>? LvMessageReceiver;
    public static event EventHandler<DeviceConnectMsg>? DeviceConnectMsgReceivers;
    public static event EventHandler<SmartInfoMsg>? SmartInfoMsgReceivers;
    public static event EventHandler<BatteryRaw>? BatteryReportReceivers;
    public static event EventHandler<LvEventMessage>? LvEventsMsgReceiver;

    public static void Post<T>(T message)
    {
        // Cases are tried in order against the runtime type, so a message whose type derives from
        // an earlier case's type goes to that earlier event. Put derived types first.
        switch (message)
        {
            case AgentStatusMsg msg:
                // Handlers run synchronously; an exception in one skips the rest and propagates
                // out of Post.
                AgentStatusChangeReceivers?.Invoke(null, msg);
                break;
            case LiveViewUiMsg msg:
                LiveViewMsgChangeReceivers?.Invoke(null, msg);
                break;
            case CommStatusMsg msg:
                CommStatusReceivers?.Invoke(null, msg);
                break;
            case CollectionMsg msg:
                CollectionMsgReceivers?.Invoke(null, msg);
                break;
            case ConfigSyncMsg msg:
                ConfigSyncMsgReceivers?.Invoke(null, msg);
                break;
            case CookedDataMsg msg:
                CookedMsgResponseReceivers?.Invoke(null, msg);
                break;
            case LvMessage msg:
                LvMessageReceiver?.Invoke(null, msg);
                break;
            case DeviceConnectMsg msg:
                DeviceConnectMsgReceivers?.Invoke(null, msg);
                break;
            case SmartInfoMsg msg:
                SmartInfoMsgReceivers?.Invoke(null, msg);
                break;
            case BatteryRaw msg:
                BatteryReportReceivers?.Invoke(null, msg);
                break;
            case LvEventMessage msg:
                LvEventsMsgReceiver?.Invoke(null, msg);
                break;
            default:
                // A null message matches no case and lands here too, logging an empty type name.
                Log.W(TAG, $"no receivers for {message?.GetType().Name}");
                break;
        }
    }

    /// <summary>
    /// Counts the handlers subscribed to the BatteryRaw event; 0 for any other type.
    /// </summary>
    public static int GetSubscriptionCount<T>()
    {
        Delegate? handlers = typeof(T) == typeof(BatteryRaw) ? BatteryReportReceivers : null;
        // GetInvocationList copies the handlers at call time, so the count can be stale once
        // another thread subscribes.
        return handlers?.GetInvocationList().Length ?? 0;
    }
}
