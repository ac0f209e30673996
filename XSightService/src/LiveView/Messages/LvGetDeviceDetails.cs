/*
 * Answers a device-details request with every queued result of every topic in the session. The
 * results go out as a response feed that includes the device name.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Messages
{
    public class LvGetDeviceDetails : LvMessage
    {
        const string TAG = "LvGetDeviceDetails";

        [JsonProperty(PropertyName = "dId")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; }

        public override void Process(ILvSessionController sessionController)
        {
            Log.D(TAG, $"Process {SessionId}");

            var topicsData = sessionController.GetSession(SessionId).GetTopicsData();

            // Each topic's whole queue is copied into a list in queue order, so a topic with four
            // queued results sends four.
            var topicOuts = topicsData.Select(keyValuePair => new TopicOut(keyValuePair.Key, keyValuePair.Value.ToList())).ToList();

            OnFeed(topicOuts, sessionController);
        }

        void OnFeed(List<TopicOut> topicOuts, ILvSessionController sessionController)
        {
            // The request's style is echoed back unchanged, and true adds the device name.
            var messageFeed = new LvFeed(SessionId, LvFeed.MODE_RESP, Style, topicOuts, true);
            messageFeed.Process(sessionController);
        }
    }
}
