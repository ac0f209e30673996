/*
 * Holds a fence status and a flag for whether data was sent; a default instance reads OUTSIDE and
 * false.
 */
#pragma warning disable CS1591

using XSightService.LiveView.Enums;

namespace XSightService.LiveView.Utils;

public struct LocationDetails {
    public FenceStatus FenceStatus;
    public bool DataSent;
}
