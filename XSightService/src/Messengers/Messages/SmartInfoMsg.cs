using Dratavo.Comm.Protocol;
using XSightService.Managers;

namespace XSightService.Messengers.Messages;

/// <summary>
/// Smart-battery info, both ways: the agent sends the battery's inputJson, the server answers
/// with the socket config for packageName in outputJson. Read and written in the same order.
/// </summary>
public class SmartInfoMsg : BaseXSightMsg
{
    public string deviceId { get; set; } = "";
    public int offset { get; set; }
    public string packageName { get; set; } = "";
    public long versionCode { get; set; }
    public string inputJson { get; set; } = "";
    public long time { get; set; }
    public string outputJson { get; set; } = "";

    public SmartInfoMsg() : base(MessageType.SMART_INFO)
    {
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        deviceId = reader.ReadDratavoString() ?? "";
        offset = reader.ReadInt32();
        packageName = reader.ReadDratavoString() ?? "";
        versionCode = reader.ReadInt64();
        inputJson = reader.ReadDratavoString() ?? "";
        time = reader.ReadInt64();
        outputJson = reader.ReadDratavoString() ?? "";
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.WriteDratavoString(deviceId);
        writer.Write(offset);
        writer.WriteDratavoString(packageName);
        writer.Write(versionCode);
        writer.WriteDratavoString(inputJson);
        writer.Write(time);
        writer.WriteDratavoString(outputJson);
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
