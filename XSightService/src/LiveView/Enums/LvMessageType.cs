/*
 * Kinds of live view messages, ranging from session control commands to requests for data and
 * tables.
 */
#pragma warning disable CS1591


namespace XSightService.LiveView.Enums;

public enum LvMessageType {
    Start,
    Stop,
    Pause,
    Resume,
    GetDeviceDetails,
    GetTimeSlice,
    SaveSess,
    GetDeviceFlag,
    BuildTable
}
