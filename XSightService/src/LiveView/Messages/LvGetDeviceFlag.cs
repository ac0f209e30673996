/*
 * Shows the received flag value as a Windows toast notification and sends no reply to the session.
 */
using Newtonsoft.Json;
using XSightService.LiveView.Interfaces;

using XSightService.LiveView.Models;
using Microsoft.Toolkit.Uwp.Notifications;

namespace XSightService.LiveView.Messages
{
    class LvGetDeviceFlag : LvMessage
    {
        const string TAG = "LvGetDeviceFlag";

        [JsonProperty(PropertyName = "dId")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "flgInfo")]
        public Flag FlagInfo { get; set; }

        public override void Process(ILvSessionController sessionController)
        {

            // The dynamic cast lets AddText be chosen at run time from the type Value holds, and a
            // null FlagInfo passes null.
            new ToastContentBuilder()
                .AddText((dynamic)FlagInfo?.FlagList.Value)
                .Show();
        }
    }
}
