using Dratavo.Comm.Protocol;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Messengers.Messages;
/// <summary>
/// Send-only payload. There is no DeserializePayload override, so a received message reads only the
/// base fields.
/// </summary>
public sealed class DeviceInfoMsg : BaseXSightMsg
{

    public DeviceInfo deviceInfo { get; set; } = new DeviceInfo();


    public DeviceInfoMsg() : base(MessageType.DEVICE_INFO)
    {
    }

    public long timeStart { get; set; }
    public int offset { get; set; }
    public long versionCode { get; set; }



    /// <summary>
    /// Field order is the wire layout, and offset is narrowed to 16 bits.
    /// </summary>
    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(versionCode);
        writer.Write(deviceInfo.deviceId);
        writer.Write((short)offset);
        writer.Write(timeStart);
        writer.Write(deviceInfo.model);
        writer.Write(deviceInfo.manufacturer);
        writer.Write(deviceInfo.carrier);
        writer.Write(deviceInfo.internalStorage);
        writer.Write(deviceInfo.systemStorage);
        writer.Write(deviceInfo.osVersion);
        writer.Write(deviceInfo.batterySize);
    }

    /// <summary>
    /// Stores freshly gathered device info, not this message's deviceInfo.
    /// </summary>
    public override void Process()
    {
        base.Process();
        CommUtils.SetLastDeviceInfo(CommUtils.GetDeviceInfo());
    }
}
