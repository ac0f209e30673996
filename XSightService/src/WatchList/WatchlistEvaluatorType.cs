/*
 * Kinds of watchlist evaluators: battery discharge rate, memory usage, storage usage and device
 * drops.
 */
using DataStore;
using XSightService.Model;
using Log = DataStore.Utils.Log;

namespace XSightService.WatchList;

public enum WatchlistEvaluatorType {
    BatteryDischargeRate,
    MemoryUsage,
    StorageUsage,
    DeviceDrop
}
