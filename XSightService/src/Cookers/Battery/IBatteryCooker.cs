/*
 * Contract for a battery cooker that processes one BatteryRaw at a time.
 */
using DataStore.CollectorRaws;
using XSightService.Cookers.Models;

#pragma warning disable CS1591

namespace XSightService.Cookers.Battery;

public interface IBatteryCooker {
    void ProcessRaw(BatteryRaw raw);
}
