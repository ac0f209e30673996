/*
 * Shape of the device-connect request payload: build, token, device info and start time, with osId
 * defaulting to 2 for Windows and offset defaulting to 0.
 */
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Messengers.models
{
    class DeviceConnectMsgJson
    {
        public const int OSID_WINDOWS = 2;
        public int build { get; set; }
        public string token { get; set; }
        public int osId { get; set; } = OSID_WINDOWS;
        public DeviceInfo deviceInfo { get; set; }

        public int offset { get; set; } = 0;

        public long timeStart { get; set; }
        public bool hasDevInfo { get; set; }
    }
}
