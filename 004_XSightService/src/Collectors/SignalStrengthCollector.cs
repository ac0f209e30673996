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
    private readonly List<SignalStrengthRaw> pendingRaws = new();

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
        lock (pendingRaws)
        {
            // A Wi-Fi and a cellular change in one poll carry the same snapshot, which is kept once.
            if (pendingRaws.Count > 0 && pendingRaws[^1].time == args.SignalStrengthRaw.time) return;
            pendingRaws.Add(CopyOf(args.SignalStrengthRaw, args.SignalStrengthRaw.time));
        }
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
        lock (pendingRaws)
        {
            if (snapshot != null) pendingRaws.Add(CopyOf(snapshot, period.endTime));
            WritePending(period.endTime);
        }
    }

    /// <summary>
    /// Writes and forgets the kept rows up to the given time.
    /// </summary>
    private void WritePending(long endTime)
    {
        var toWrite = pendingRaws.Where(it => it.time <= endTime).ToList();
        if (toWrite.Count == 0) return;
        using var db = new XSightDbContext();
        db.SignalStrengthRaws.Insert(toWrite);
        pendingRaws.RemoveAll(it => it.time <= endTime);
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
        lock (pendingRaws)
        {
            pendingRaws.RemoveAll(it => it.time > period.startTime && it.time <= period.endTime);
        }
        using var db = new XSightDbContext();
        db.SignalStrengthRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        networkManager.SignalStrengthChanged -= OnSignalStrengthChanged;
        networkManager.Stop();
        networkChangeLogger.Stop();
        lock (pendingRaws)
        {
            WritePending(long.MaxValue);
        }
    }
}
