/*
 * Outgoing response to a save-session request; it bundles all collected topics into one device
 * list and sends itself through the session controller when processed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Messages
{
    public class LvSaveSessFeed : LvMessage
    {
        [JsonProperty("devLst")]
        public List<DeviceList> DeviceLists { get; set; }

        [JsonProperty("style")]
        public string Style { get; set; }

        [JsonProperty("savId")]
        public int SaveId { get; set; }

        /// <summary>
        /// Fills the fixed response fields (ok status, response mode, live state, all-device style)
        /// and carries the session and save ids passed in.
        /// </summary>
        public LvSaveSessFeed(int sId, int saveId, List<TopicOut> topicOuts)
        {
            Type = "SaveSessFeed";
            Mode = LvFeed.MODE_RESP; 
            Status = "ok"; 
            SessionId = sId;
            State = LvFeed.STATE_LIVE;
            Style = LvFeed.STYLE_ALL_ALL_DEV;
            SaveId = saveId;
            DeviceLists = new List<DeviceList>
            {
                new(topicOuts, true)
            };
        }

        public override void Process(ILvSessionController sessionController)
        {
            SendFeedMessage(sessionController);
        }
    }
}
