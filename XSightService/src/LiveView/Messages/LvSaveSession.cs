/*
 * Handles a save-session request by gathering the session's stored topic results, keeping only
 * recent ones, and answering with an LvSaveSessFeed that echoes SaveId.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using XSightService.Controllers;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Messages
{
    public class LvSaveSession : LvMessage
    {
        private const string TAG = nameof(LvSaveSession);

        [JsonProperty("sName")]
        public string SaveName { get; set; }

        [JsonProperty("savId")]
        public int SaveId { get; set; }

        public override void Process(ILvSessionController sessionController)
        {
            Log.D(TAG, "Process " + SessionId);
            var topicsData = sessionController.GetSession(SessionId).GetTopicsData();
            // One timestamp is taken up front so every topic is filtered against the same cutoff.
            var currentTime = global::XSightService.Utils.Util.GetCurrentTimeMillis;
            var topicOuts = new List<TopicOut>();

            foreach (var item in topicsData)
            {
                var dataToFeed = new List<Result>();
                dataToFeed.AddRange(GetTopicDataToFeed(item.Value, currentTime));
                topicOuts.Add(new(item.Key, dataToFeed));
            }
            OnFeed(topicOuts, sessionController);
        }

        /// <summary>
        /// Keeps results whose age, in whole seconds by integer division truncating toward zero, is
        /// at most dataStoreTime: with dataStoreTime 60, an age of 60500 ms gives -60 and is kept,
        /// while 61000 ms gives -61 and is dropped.
        /// </summary>
        IEnumerable<Result> GetTopicDataToFeed(IEnumerable<Result> results, long currentTime) =>
            results.Where(x => ((x.CollectTime - currentTime) / 1000L) >= -1 * LvSessionController.dataStoreTime);

        private void OnFeed(List<TopicOut> topicOuts, ILvSessionController sessionController)
        {
            LvSaveSessFeed liveViewFeed = new(SessionId, SaveId, topicOuts);
            liveViewFeed.Process(sessionController);
        }
    }
}
