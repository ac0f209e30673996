/*
 * Builds the device identity messages sent to the server and keeps the state they depend on in the
 * global settings table: the last reported device info, the last carrier and the last config sync
 * time. It also resolves the server address list, preferring the stored list and falling back to
 * the MC config. Config values are turned into a reconnect interval and server priority ranks.
 */
using DataStore;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using XSightService.Collectors.Helpers;
using XSightService.Cookers.Models;
using XSightService.Messengers.Messages;
using XSightService.Messengers.models;
using XSightService.Configs;
using XSightService.Configuration;
using XSightService.Configuration.Managers;

namespace XSightService.Utils;

public static class CommUtils
{
    private const string TAG = "CommUtils";
    private const string LAST_DEVICE_INFO = "lastDeviceInfoObj";
    private const string LAST_CONFIG_SYNC_MSG_TIME = "lastAgentConfigMsgReceivedTime";

    /// <summary>
    /// When the MC config is empty, the returned message has neither JSON nor a device id set.
    /// Missing keys default to empty strings.
    /// </summary>
    public static DeviceConnectMsg GetDeviceConnectMsg()
    {
        Dictionary<string, string> mcConfig = McConfig.GetMcConfig();

        if (mcConfig.Any())
        {
            string xsToken = mcConfig.GetValueOrDefault("XSight.Token", "");
            DeviceConnectMsgJson deviceConnectMsgJson = GetDeviceConnectMsgJson(xsToken);
            string jsonString = JsonConvert.SerializeObject(deviceConnectMsgJson);

            return new DeviceConnectMsg
            { jsonString = jsonString, deviceId = mcConfig.GetValueOrDefault("Device.DeviceID", "") };
        }

        return new DeviceConnectMsg();
    }

    private static DeviceConnectMsgJson GetDeviceConnectMsgJson(string xsToken)
    {
        DeviceInfo deviceInfo = GetDeviceInfo();
        string lastDeviceInfo = GetLastDeviceInfoString();
        // True when nothing is stored yet, or when the current info's string form differs from the
        // stored one. Only SetLastDeviceInfo updates that stored string, so until it is called
        // every connect message reports the info as new.
        bool hasDeviceInfo = lastDeviceInfo == null || deviceInfo.ToString() != lastDeviceInfo;

        // offset is the local UTC offset in whole minutes; for example, UTC+5:30 gives 330 and
        // UTC-4 gives -240.
        return new DeviceConnectMsgJson
        {
            build = Util.GetXSightVersionCode(),
            token = xsToken,
            deviceInfo = deviceInfo,
            hasDevInfo = hasDeviceInfo,
            offset = (int)DateTimeOffset.Now.Offset.TotalMinutes,
            osId = DeviceConnectMsgJson.OSID_WINDOWS,
            timeStart = Util.GetCurrentTimeMillis
        };
    }

    public static DeviceInfoMsg GetDeviceInfoMsg()
    {
        return new DeviceInfoMsg
        {
            deviceInfo = GetDeviceInfo(),
            versionCode = Util.GetXSightVersionCode(),
            offset = (int)DateTimeOffset.Now.Offset.TotalMinutes,
            timeStart = Util.GetCurrentTimeMillis
        };
    }

    public static DeviceInfo GetDeviceInfo()
    {
        DeviceInfo deviceInfo = new();

        deviceInfo.deviceId = McUtils.GetDeviceId();
        deviceInfo.osVersion = Environment.OSVersion.Version.ToString();
        deviceInfo.carrier = Util.GetCellCarrierName();
        int rateCapacity = Util.GetBatteryRatedCapacity(0); // getRateCapacity
        // For example, a rated capacity of 50 gives a batterySize of 50000.
        deviceInfo.batterySize = 1000 * rateCapacity; // Keep this as old code.

        CollectSystemInfo(deviceInfo);

        return deviceInfo;
    }

    /// <summary>
    /// Manufacturer and model come from the BIOS registry key. If the key cannot be opened or a
    /// value is absent, the field becomes an empty string.
    /// </summary>
    private static void CollectSystemInfo(DeviceInfo deviceInfo)
    {
        string subkey = "HARDWARE\\DESCRIPTION\\System\\BIOS";
        RegistryKey? regKey = RegistryUtils.GetRegistryKey(subkey);

        deviceInfo.manufacturer = (string)regKey?.GetValue("SystemManufacturer")! ?? "";
        deviceInfo.model = (string)regKey?.GetValue("SystemFamily")! ?? ""; // https://www.sourcecodester.com/csharp/4077/how-retrieve-serial-number-and-model-hp-laptop-using-c.html
        deviceInfo.internalStorage = Util.GetInternalStorage();
    }

    /// <summary>
    /// An empty stored string is treated like a missing one and returns null, so the caller sees no
    /// previous device info.
    /// </summary>
    private static string? GetLastDeviceInfoString()
    {
        using XSightDbContext db = new();
        string? lastDeviceInfo = db.GlobalSettingsRaws.Get(LAST_DEVICE_INFO);

        if (!string.IsNullOrEmpty(lastDeviceInfo))
        {
            return lastDeviceInfo;
        }

        return null;
    }

    public static void SetLastDeviceInfo(DeviceInfo deviceInfo)
    {
        using XSightDbContext db = new();
        db.GlobalSettingsRaws.Put(LAST_DEVICE_INFO, deviceInfo.ToString());
        // The carrier the server knows, which a successful cook compares with the current one.
        db.GlobalSettingsRaws.Put(GlobalSettingsKeys.LAST_CARRIER, deviceInfo.carrier);
    }

    /// <summary>
    /// The address list stored in the database wins. Only when it is null or empty are addresses
    /// read from the MC config, and those are not written back here. Entries are split on commas
    /// without trimming, so "a, b" yields "a" and " b".
    /// </summary>
    public static List<string> GetServerAddress()
    {
        Log.D(TAG, "GetServerAddress");
        List<string> serverAddresses = new();

        string holdingServerAddressList = DbUtil.GetServerAddress();
        if (string.IsNullOrEmpty(holdingServerAddressList))
        {
            var serverAddressFromMc = GetServerAddressFromMc();
            if (serverAddressFromMc.Any())
            {
                serverAddresses.AddRange(serverAddressFromMc);
            }
        }
        else
        {
            string[] strArrayParts = holdingServerAddressList.Split(',');
            serverAddresses.AddRange(strArrayParts.ToList());
        }

        return serverAddresses;
    }

    // @return list of server addresses from MC
    // xsight.serveraddresses or deploysvr1 in mc config
    // high.priority,med.priority,low.priority
    private static List<string> GetServerAddressFromMc()
    {
        // XSight.serveraddresses takes precedence over Connection.DeploySvr1. With neither key
        // present, or an empty config, the result is an empty list.
        Log.D(TAG, "GetServerAddressFromMc");
        Dictionary<string, string> mcConfig = McConfig.GetMcConfig();

        string? serverAddressStrings = null;
        List<string> serverAddresses = new();

        if (mcConfig.Any())
        {
            if (mcConfig.ContainsKey("XSight.serveraddresses"))
            {
                serverAddressStrings = mcConfig["XSight.serveraddresses"];
            }
            else if (mcConfig.ContainsKey("Connection.DeploySvr1"))
            {
                serverAddressStrings = mcConfig["Connection.DeploySvr1"];
            }
        }

        if (serverAddressStrings is not null)
        {
            string[] arrayParts = serverAddressStrings.Split(',');
            serverAddresses = arrayParts.ToList();
        }

        return serverAddresses;
    }

    /// <summary>
    /// Store the time of receiving the last config sync message from Xsight-client
    /// </summary>
    public static void SetConfigSyncMsgReceivedTime(long time)
    {
        using XSightDbContext db = new();
        db.GlobalSettingsRaws.Put(LAST_CONFIG_SYNC_MSG_TIME, time.ToString());
    }

    /// <summary>
    /// With nothing stored, this reports a time ten minutes before now, so the first check sees the
    /// last sync as ten minutes old. A stored value that is not a number makes long.Parse throw.
    /// </summary>
    public static long LastConfigSyncMsgReceivedTime()
    {
        using XSightDbContext db = new();
        string? lastTimeString = db.GlobalSettingsRaws.Get(LAST_CONFIG_SYNC_MSG_TIME);
        if (lastTimeString is not null)
        {
            return long.Parse(lastTimeString);
        }

        return Util.GetCurrentTimeMillis - Util.GetMillisFromMin(10);
    }

    /// <summary>
    /// Reads reconnectAttemptTimeout in seconds from the xasCfg messenger config. If the manager,
    /// its config or the value is null, it falls back to 900 seconds.
    /// </summary>
    public static long GetCommReconnectInterval()
    {
        int? interval = ConfigManagerFactory.GetInstance<MessengerConfigManager>("xasCfg")?.config?.reconnectAttemptTimeout;
        return Util.GetMillisFromSec(interval ?? 900);
    }

    /// <summary>
    /// Maps a priority word to a rank, case-insensitively, where a lower rank means higher
    /// priority. For example, "HIGH" gives 0 and "Med" gives 1, while "low" or any unknown word
    /// gives 2.
    /// </summary>
    public static int GetServerPriority(string priorityString)
    {
        return priorityString.ToLower() switch
        {
            "high" => 0,
            "med" => 1,
            "low" => 2,
            _ => 2
        };
    }

    /// <summary>
    /// Unlike GetServerAddress, this returns the raw comma-separated string. When none is stored,
    /// it saves the XSight.serveraddresses value from the MC config to the database, so later calls
    /// read it from there. Connection.DeploySvr1 is not consulted here. With nothing stored and no
    /// such key, the stored empty or null value is returned as is.
    /// </summary>
    public static string GetAllServerAddresses()
    {
        Log.D(TAG, "GetServerAddress url");

        string serverAddresses = DbUtil.GetServerAddress();
        if (string.IsNullOrEmpty(serverAddresses))
        {
            Dictionary<string, string> mcConfig = McConfig.GetMcConfig();
            if (mcConfig.TryGetValue("XSight.serveraddresses", out string serverAddressFromMcConfig))
            {
                DbUtil.SetServerAddress(serverAddressFromMcConfig);
                return serverAddressFromMcConfig;
            }
        }

        return serverAddresses;
    }
}
