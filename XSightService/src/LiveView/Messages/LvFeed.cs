/*
 * Defines the general feed reply and the style, state and mode strings that other messages share.
 * The constructor fills the reply header and wraps the topics in one DeviceList, and Process
 * serializes and sends the message.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Messages
{
    public class LvFeed : LvMessage
    {
        /// <summary>
        /// The first part is read by StyleParser as a time and the second decides display-only
        /// filtering.
        /// </summary>
        public const string STYLE_0_ALL_DEV = "0,all,dev";
        public const string STYLE_0_DISP_DEV = "0,disp,dev";
        public const string STYLE_0_SDISP_DEV = "0,sdisp,dev";
        public const string STYLE_ALL_ALL_DEV = "all,all,dev";

        public const string STATE_LIVE = "live";
        public const string MODE_RESP = "resp";
        public const string MODE_NOTIFY = "notify";

        public LvFeed(int sId, string mode, string style, List<TopicOut> topicOuts, bool addDeviceName = false)
        {
            Type = "Feed";
            Mode = mode;
            Status = "ok";
            SessionId = sId;
            State = STATE_LIVE;
            Style = style;
            // addDeviceName defaults to false, so plain feeds carry only the device ID.
            DeviceLists = new List<DeviceList>() { new DeviceList(topicOuts, addDeviceName) };
        }

        [JsonProperty(PropertyName = "devLst")]
        public List<DeviceList> DeviceLists { get; set; }

        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; }

        public override void Process(ILvSessionController sessionController)
        {
            SendFeedMessage(sessionController);
        }
    }
}
