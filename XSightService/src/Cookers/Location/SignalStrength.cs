/*
 * Signal quality levels, with NO_SIGNAL as the default zero value and NO_DATA kept separate from
 * it.
 */
#pragma warning disable 1591

namespace XSightService.Cookers.Location;

public enum SignalStrength {
    NO_SIGNAL,
    GOOD,
    AVERAGE,
    BAD,
    NO_DATA
}
