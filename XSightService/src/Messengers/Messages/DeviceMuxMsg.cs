using DataStore.Utils;
using Dratavo.Comm.Protocol;
using Newtonsoft.Json;
using XSightService.Configuration.Models;
using XSightService.LiveView.Handler;
using XSightService.Managers;
using XSightService.Utils;

namespace XSightService.Messengers.Messages;

/// <summary>
/// The multiplexed JSON channel: messageType selects what payload holds, both ways. The payload
/// is one string after the base fields.
/// </summary>
public class DeviceMuxMsg : BaseXSightMsg
{
    private const string TAG = nameof(DeviceMuxMsg);
    public const int CONFIG_MSG_TYPE = 0x1;
    public const int LV_MSG_TYPE = 0x2;

    public int messageType { get; set; }
    public string payload { get; set; } = "";

    public DeviceMuxMsg() : base(MessageType.DEVICE_MUX)
    {
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        messageType = reader.ReadInt32();
        payload = reader.ReadDratavoString() ?? "";
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(messageType);
        writer.WriteDratavoString(payload);
    }

    /// <summary>
    /// A config payload records the sync time and goes to the ConfigSyncMsg receivers; a Live View
    /// payload is decoded into its LvMessage. A payload that fails to decode or to be handled is
    /// logged and dropped.
    /// </summary>
    public override void Process()
    {
        base.Process();
        Log.D(TAG, $"Process type {messageType}");
        try
        {
            switch (messageType)
            {
                case CONFIG_MSG_TYPE:
                    var configSyncMsg = JsonConvert.DeserializeObject<ConfigSyncMsg>(payload);
                    if (configSyncMsg == null) return;
                    CommUtils.SetConfigSyncMsgReceivedTime(Util.GetCurrentTimeMillis);
                    EventBus.Post(configSyncMsg);
                    break;
                case LV_MSG_TYPE:
                    EventBus.Post(LvMessageHandler.DeserializePayload(payload));
                    break;
                default:
                    Log.W(TAG, $"unknown message type {messageType}");
                    break;
            }
        }
        catch (Exception e)
        {
            Log.E(TAG, $"cannot process payload of type {messageType}: {e.Message}");
        }
    }
}
