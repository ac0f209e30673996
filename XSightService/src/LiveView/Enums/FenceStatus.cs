/*
 * Whether a location is inside or outside a fence, or UNKNOWN.
 */
#pragma warning disable CS1591


namespace XSightService.LiveView.Enums;

public enum FenceStatus {
    OUTSIDE,
    INSIDE,
    UNKNOWN
}
