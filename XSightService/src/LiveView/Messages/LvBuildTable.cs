/*
 * Answers a build-table request by turning each of the session's previous values into a topic with
 * a one-result list, then sending them in a feed reply. LvBuildTable.Process builds the topic list
 * and passes it to LvBuildTableFeed, whose constructor fills the reply header and whose Process
 * serializes and sends it.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using System.Linq;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Messages
{
    public class LvBuildTable : LvMessage
    {
        const string TAG = "LvBuildTable";

        public override void Process(ILvSessionController sessionController)
        {
            Log.D(TAG, $"Process {SessionId}");

            var prevValues = sessionController.GetSession(SessionId).GetPrevValues();
            // Each key becomes a topic ID and its single stored value becomes a one-element list,
            // so three previous values yield three TopicOuts of one Result each.
            var topicOuts = prevValues.Select(keyValuePair => new TopicOut(keyValuePair.Key, new System.Collections.Generic.List<Result>() { keyValuePair.Value })).ToList();
            OnFeed(topicOuts, sessionController);
        }

        void OnFeed(System.Collections.Generic.List<TopicOut> topicOuts, ILvSessionController sessionController)
        {
            var messageBuildTableFeed = new LvBuildTableFeed(SessionId, topicOuts);
            messageBuildTableFeed.Process(sessionController);
        }
    }

    public class LvBuildTableFeed : LvMessage
    {
        public LvBuildTableFeed(int sId, System.Collections.Generic.List<TopicOut> topicOuts) {
            // Unlike LvFeed, the type is fixed to "BuildTableFeed" and the style to "0,all,dev",
            // and the device name is always included.
            Type = "BuildTableFeed";
            Mode = LvFeed.MODE_RESP;
            Status = "ok";
            SessionId = sId;
            State = LvFeed.STATE_LIVE;
            Style = LvFeed.STYLE_0_ALL_DEV;
            DeviceLists = new System.Collections.Generic.List<DeviceList>() { new DeviceList(topicOuts, true) };
        }

        [JsonProperty(PropertyName = "devLst")]
        public System.Collections.Generic.List<DeviceList> DeviceLists { get; set; }

        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; }

        public override void Process(ILvSessionController sessionController)
        {
            // Serializes this whole object, including devLst and style, and sends it through the
            // controller.
            SendFeedMessage(sessionController);
        }
    }
}
