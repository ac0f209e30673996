using Dratavo.Comm.Protocol;
using XSightService.Managers;

namespace XSightService.Messengers.Messages;

/// <summary>
/// The payload is three strings, read and written in the same order. Change both methods together
/// or the peer misreads the payload.
/// </summary>
public class DeviceConnectMsg : BaseXSightMsg
{
    public string serverUrl { get; set; } = "";
    public string jsonString { get; set; } = "";
    public string deviceId { get; set; } = "";

    public DeviceConnectMsg() : base(MessageType.DEVICE_CONNECT)
    {
    }


    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        serverUrl = reader.ReadDratavoString();
        jsonString = reader.ReadDratavoString();
        deviceId = reader.ReadDratavoString();
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(serverUrl);
        writer.Write(jsonString);
        writer.Write(deviceId);
    }

    /// <summary>
    /// Base processing runs first, then the message is handed to event bus subscribers.
    /// </summary>
    public override void Process()
    {
        base.Process();
        EventBus.Post(this);
    }
}
