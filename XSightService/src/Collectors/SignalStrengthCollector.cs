using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Collectors.Utils;
using XSightService.Events.Network;
using XSightService.Model;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Keeps each signal change the network manager reports and writes them with one snapshot taken at
/// every collection, stamped with the window's end. The network change logger runs alongside.
/// </summary>
public class SignalStrengthCollector : BaseCollector
{
    private const string TAG = nameof(SignalStrengthCollector);
    public const string NAME = "signal_strength_collector";
    private readonly NetworkManager networkManager = new();
    private readonly NetworkChangeLogger networkChangeLogger = new();
    private readonly PendingRaws<SignalStrengthRaw> pendingRaws = new(db => db.SignalStrengthRaws);
    private long lastChangeTime;

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
        networkManager.SignalStrengthChanged += OnSignalStrengthChanged;
        networkManager.Start();
        _ = networkChangeLogger.StartAsync();
    }

    private void OnSignalStrengthChanged(object sender, SignalStrengthEventArgs args)
    {
        // A Wi-Fi and a cellular change in one poll carry the same snapshot, which is kept once.
        if (args.SignalStrengthRaw.time == lastChangeTime) return;
        lastChangeTime = args.SignalStrengthRaw.time;
        pendingRaws.Add(CopyOf(args.SignalStrengthRaw, args.SignalStrengthRaw.time));
    }

    public override void Collect(TimePeriod period)
    {
        SignalStrengthRaw? snapshot = null;
        try
        {
            var profiles = NetworkUtils.GetConnectedConnProfiles().GetAwaiter().GetResult();
            snapshot = new SignalStrengthData(profiles, false).GetSignalStrengthRaw();
        }
        catch (Exception e)
        {
            Log.E(TAG, "signal snapshot failed: " + e.Message);
        }
        if (snapshot != null) pendingRaws.Add(CopyOf(snapshot, period.endTime));
        pendingRaws.Write(period.endTime);
    }

    /// <summary>
    /// The network manager keeps and reuses its snapshot, so each row is a copy of it.
    /// </summary>
    private static SignalStrengthRaw CopyOf(SignalStrengthRaw raw, long time)
    {
        return new SignalStrengthRaw
        {
            time = time,
            wifiSignalBar = raw.wifiSignalBar,
            ssid = raw.ssid,
            cellularSignalBar = raw.cellularSignalBar,
            cellularCarrier = raw.cellularCarrier,
            cellularNetworkSpeed = raw.cellularNetworkSpeed,
            cellularIsRoaming = raw.cellularIsRoaming,
            bssid = raw.bssid
        };
    }

    public override void Clear(TimePeriod period)
    {
        pendingRaws.Clear(period);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        networkManager.SignalStrengthChanged -= OnSignalStrengthChanged;
        networkManager.Stop();
        networkChangeLogger.Stop();
        pendingRaws.Write(long.MaxValue);
    }
}
