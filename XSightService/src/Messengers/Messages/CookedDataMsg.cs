using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Comm.Protocol;
using DataStore.Utils;
using XSightService.Cookers.Location;
using XSightService.Cookers.Models;
using XSightService.Model;
using XSightService.Utils;
using XSightService.Managers;

namespace XSightService.Messengers.Messages;
/// <summary>
/// Carries the COOK_DATA upload. Outgoing and incoming payloads have different layouts, and the
/// data lists are only written on the sending side.
/// </summary>
public class CookedDataMsg : BaseXSightMsg
{
    public const string TAG = "CookedDataMsg";
    public List<AppData> appDataList { get; set; } = new List<AppData>();
    public List<LocationSignalData> locDataList { get; set; } = new List<LocationSignalData>();
    public List<DeviceData> deviceDataList { get; set; } = new List<DeviceData>();
    public List<ApplicationData> appEventList { get; set; } = new List<ApplicationData>();
    public List<SmartBatteryData> smartDataList { get; set; } = new List<SmartBatteryData>();
    public string deviceId { get; set; } = "";
    public string configId { get; set; } = "";
    public string config { get; set; } = "";
    public string batteryId { get; set; } = "";

    public CookedDataMsg() : base(MessageType.COOK_DATA)
    {
    }

    public int flags { get; set; }
    public int timeOffset { get; set; }
    public long timeStart { get; set; }
    public long timeEnd { get; set; }
    public long versionCode { get; set; }
    public string carrier { get; set; }
    public int length { get; set; }
    public int status { get; set; }
    /// <summary>
    /// Base processing runs first, then the message is posted on the event bus for subscribers.
    /// </summary>
    public override void Process()
    {
        base.Process();
        // Post an event
        EventBus.Post(this);
    }
    /// <summary>
    /// After the base fields, the incoming payload holds only status and the two config strings, in
    /// this order.
    /// </summary>
    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        status = reader.ReadInt32();
        configId = reader.ReadDratavoString();
        config = reader.ReadDratavoString();

    }
    /// <summary>
    /// Write order is the wire layout. The five data sections follow only when flags is nonzero,
    /// and always in device, battery, app, app event, location order.
    /// </summary>
    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(versionCode);
        writer.Write(deviceId);
        writer.Write(configId);
        // timeOffset is narrowed to 16 bits and flags is written as an unsigned 32-bit value.
        writer.Write((short)timeOffset);
        writer.Write((uint)flags);
        writer.Write(timeStart);
        writer.Write(timeEnd);
        writer.Write(batteryId);
        if (flags != 0)
        {
            DeviceDataSerialize(writer);
            SmartDataSerialize(writer);
            AppDataSerialize(writer);
            AppEventDataSerialize(writer);
            LocationDataSerialize(writer);
        }

        // This is the position in the whole stream, so it counts the base payload too.
        length = (int)writer.BaseStream.Position;
        DbUtil.SetLastCookSize(length);
        Log.D(TAG, $"cooking finished with msg length {length} bytes");
    }

    private void LocationDataSerialize(DratavoStreamWriter writer)
    {
        writer.Write(locDataList.Count);
        foreach (LocationSignalData locData in locDataList)
        {
            writer.Write(locData.collectedDate);
            writer.Write(locData.latitude);
            writer.Write(locData.longitude);
            // This depends on the message-level carrier, so every entry gets the same choice. A
            // null or empty carrier omits the cell fields.
            bool cellRaw = !string.IsNullOrEmpty(carrier);
            writer.Write(cellRaw);
            if (cellRaw)
            {
                writer.Write((byte)NetworkSpeed.GetNumVal(locData.networkGen));
                writer.Write((byte)locData.signalStrength);
                writer.Write(locData.isRoaming); 
            }
            // A negative strength means no Wi-Fi reading and omits the Wi-Fi fields.
            bool wifiRaw = locData.wifiSignalStrength >= 0;
            writer.Write(wifiRaw);
            if (wifiRaw)
            {
                writer.WriteDratavoString(locData.ssid);
                writer.Write(Util.ParseBssid(locData.bssid));
                writer.Write((byte)locData.wifiSignalStrength);
            }
        }
    }

    private void AppEventDataSerialize(DratavoStreamWriter writer)
    {
        writer.Write(appEventList.Count);
        foreach (ApplicationData datum in appEventList)
        {
            writer.Write(datum.timePeriod.startTime);
            writer.Write(datum.appEventAggregate.Count);
            foreach (AppEvent app in datum.appEventAggregate)
            {
                writer.Write(app.packageName);
                writer.Write(app.appName);
                writer.Write(app.versionName);
                writer.Write(app.eventTime);
                writer.Write(app.eventType);
                writer.Write(app.isSystem);
                writer.Write(app.isBrowser);
                // Rounds to the nearest 1024: 1535 gives 1, 1536 gives 2.
                writer.Write((int)((app.appStorage + 512)/1024));
            }
        }
    }

    private void AppDataSerialize(DratavoStreamWriter writer)
    {
        writer.Write(appDataList.Count);

        foreach (AppData appData in appDataList)
        {
            writer.Write(appData.startTime);
            writer.Write(appData.packageName);
            writer.Write((byte)appData.connectionTypeId);
            writer.Write((byte)appData.appDrain);
            // Milliseconds are rounded to seconds: 1499 gives 1, 1500 gives 2. Values beyond 32767
            // seconds wrap in the short.
            writer.Write((short)((appData.foregroundTime + 500) / 1000));
            writer.Write((byte)appData.visitCount);
            // Traffic of 1 to 511 is sent as 1 so it does not round to zero. Both branches write
            // an Int32, so the layout is fixed. For example, 700 gives 1 and 1536 gives 2.
            if (appData.download > 0 && appData.download < 512)
            {
                writer.Write(1);
            } else
            {
                writer.Write((int)(appData.download + 512)/1024);
            }
            // Upload follows the same rule as download.
            if (appData.upload > 0 && appData.upload < 512)
            {
                writer.Write(1);
            }
            else
            {
                writer.Write((int)(appData.upload + 512)/1024); 
            }
        }
    }

    private void SmartDataSerialize(DratavoStreamWriter writer)
    {
        writer.Write((smartDataList.Count));
        foreach (SmartBatteryData smartData in smartDataList)
        {
            writer.Write(smartData.timePeriod.startTime);
            writer.Write(smartData.mfgBatteryId);
            writer.Write((short)smartData.dischargeLevel);
            writer.Write((short)Util.GetSecondsFromMillis(smartData.dischargeTime));
            writer.Write((short)smartData.chargeGain);
            writer.Write((short)smartData.currentCapacity);
            writer.Write(smartData.cycleCount);
            writer.Write((byte)smartData.chargeLevel);
            writer.Write((byte)smartData.removeCount);

        }
    }

    private void DeviceDataSerialize(DratavoStreamWriter writer)
    {
        writer.Write(deviceDataList.Count);

        foreach (DeviceData deviceData in deviceDataList)
        {

            writer.Write(deviceData.timePeriod.startTime);
            // Rounded to whole seconds the same way as foreground time.
            writer.Write((short)((deviceData.roamingDuration + 500) / 1000));
            writer.Write((byte)deviceData.temperature);
            writer.Write((short)deviceData.chargePattern);
            writer.Write((short)deviceData.chargeType);
            writer.Write((byte)deviceData.level);
            writer.Write((byte)deviceData.chargeCycle.totalDischarge);
            writer.Write(deviceData.batteryHealth);
            writer.Write((short)deviceData.chargeCycle.totalDischargeTimeSec);
            // Rounded to the nearest 1024 like app storage, then written as an Int32.
            writer.Write((int)((deviceData.freeStorage + 512)/1024));
        }
    }
}
