/*
 * Polls the connected connection profiles every 15 seconds on a repeating scheduler task and turns
 * each reading into Wi-Fi and cellular bar counts. Each poll first stores the new raw snapshot and
 * then assigns both bar properties. A setter raises SignalStrengthChanged only when its value
 * differs, so one poll can raise the event zero, one or two times. Every event carries that poll's
 * snapshot, and nothing is polled until Start is called.
 */
using System;
using System.Collections.Generic;
using XSightService.Collectors.Utils;
using XSightService.Model;
using XSightService.Scheduler;
using DataStore.CollectorRaws;
using DataStore.Utils;

namespace XSightService.Events.Network;

public sealed class NetworkManager
{
    private const int POLLING_INTERVAL_MS = 15000;

    private int prevWifiBars;
    private int wifiSignalBars;
    private int prevCellularBars;
    private int cellularSignalBars;

    public event SignalStrengthChangedEventHandler SignalStrengthChanged;

    public int WifiSignalBars
    {
        get => wifiSignalBars;
        set
        {
            // The old count is kept only for the log line and is overwritten on every assignment,
            // even when the value does not change.
            prevWifiBars = wifiSignalBars;

            if (SetField(ref wifiSignalBars, value))
                OnWifiSignalStrengthChanged();
        }
    }

    public int CellularSignalBars
    {
        get => cellularSignalBars;
        set
        {
            prevCellularBars = cellularSignalBars;

            if (SetField(ref cellularSignalBars, value))
                OnCellularSignalStrengthChanged();
        }
    }

    private SignalStrengthRaw signalStrengthRaw;

    private void InvokeSignalStrengthChangedEvent(SignalStrengthEventArgs args) => SignalStrengthChanged?.Invoke(this, args);

    private static bool SetField<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;

        return true;
    }

    private void OnWifiSignalStrengthChanged()
    {
        Log.I(nameof(NetworkManager), $"# of {nameof(WifiSignalBars)} changed from {prevWifiBars} -> {wifiSignalBars}!");
        InvokeSignalStrengthChangedEvent(new SignalStrengthEventArgs(signalStrengthRaw));
    }

    private void OnCellularSignalStrengthChanged()
    {
        Log.I(nameof(NetworkManager), $"# of {nameof(CellularSignalBars)} changed from {prevCellularBars} -> {cellularSignalBars}!");
        InvokeSignalStrengthChangedEvent(new SignalStrengthEventArgs(signalStrengthRaw));
    }

    private void UpdateNetworkDetails()
    {
        var networkData = new SignalStrengthData(NetworkUtils.GetConnectedConnProfiles().GetAwaiter().GetResult(), false);
        if (!networkData.hasData)
        {
            // Backing fields are written directly, so losing all data clears the state without a
            // log line or an event.
            wifiSignalBars = 0;
            cellularSignalBars = 0;
            signalStrengthRaw = null;
            return;
        }

        var data = networkData.GetSignalStrengthRaw();
        // A first reading, or a different BSSID or carrier, zeroes both counts so the property
        // assignments below still fire on the new network: 3 bars before and 3 after a BSSID
        // change go 3 → 0 → 3 and raise the event, though a new value of 0 raises nothing.
        var resetSignalValue = signalStrengthRaw == null
            || data.bssid != signalStrengthRaw.bssid
            || data.cellularCarrier != signalStrengthRaw.cellularCarrier;

        if (resetSignalValue)
        {
            wifiSignalBars = 0;
            cellularSignalBars = 0;
        }

        // Stored before the property assignments so the event args built in the change handlers
        // carry this poll's snapshot.
        signalStrengthRaw = data;

        WifiSignalBars = signalStrengthRaw.wifiSignalBar;
        CellularSignalBars = signalStrengthRaw.cellularSignalBar;
    }

    private TimerTask PollSignalStrength()
    {
        return new TimerTask(UpdateNetworkDetails);
    }

    public void Start()
    {
        TimeScheduler.instance.ScheduleRepeatingTimer(PollSignalStrength(), POLLING_INTERVAL_MS);
    }

    public void Stop()
    {
        TimeScheduler.instance.RemoveTask(PollSignalStrength());
    }

    /// <summary>
    /// Counts the delegates in the multicast list, with duplicate subscriptions counted separately,
    /// and returns 0 when nothing is subscribed.
    /// </summary>
    public int GetSubscriberCount() => SignalStrengthChanged?.GetInvocationList().Length ?? 0;
}

public class SignalStrengthEventArgs : EventArgs
{
    public SignalStrengthRaw SignalStrengthRaw { get; }

    public SignalStrengthEventArgs(SignalStrengthRaw signalStrengthRaw)
    {
        SignalStrengthRaw = signalStrengthRaw;
    }
}
