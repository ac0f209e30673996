/*
 * Answers a time-slice request with at most one result per topic, chosen by age from the session's
 * queued data. Process keeps the topic data in a field and parses the style, defaulting to
 * "all,all,all". It then runs FetchTopics over the standard topics and afterwards the custom ones,
 * so standard topics come first in the reply. FetchTopics picks an age limit for each topic,
 * GetResults picks the result, and the reply echoes the style.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using DataStore.Utils;

using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
using XSightService.LiveView.Utils;
using XSightService.Controllers;
using XSightService.Utils;

namespace XSightService.LiveView.Messages
{
    public class LvGetTimeSlice: LvMessage
    {
        const string TAG = "LvGetTimeSlice";

        [JsonProperty(PropertyName = "style")]
        public string Style { get; set; } = string.Empty;

        /// <summary>
        /// Set by Process before FetchTopics runs, and read by GetResults, which would fail if
        /// called first.
        /// </summary>
        Dictionary<int, Queue<Result>> topicsData;

        public override void Process(ILvSessionController sessionController)
        {
            Log.D(TAG, $"Process {SessionId}");
            
            var session = sessionController.GetSession(SessionId);

            topicsData = session.GetTopicsData();

            var styleParser = new StyleParser(Style ?? StyleParser.ALL_ALL_ALL);

            var topicOuts = new List<TopicOut>();
            {
                var topicIns = session.GetStandardTopics();
                FetchTopics(ref styleParser, topicIns, ref topicOuts);

                topicIns = session.GetCustomTopics();
                FetchTopics(ref styleParser, topicIns, ref topicOuts);

                OnFeed(topicOuts, styleParser.ToString(), sessionController);
            }
        }

        private void FetchTopics(ref StyleParser styleParser, in Dictionary<int, TopicIn> topicIns, ref List<TopicOut> topicOuts)
        {
            foreach (var (topicId, topicIn) in topicIns)
            {
                var results = new List<Result>();
                // Only displayable topics under a style whose second part is "disp" use the
                // style's time; every other topic uses the negated dataStoreTime.
                if (styleParser.DisplayOnly && topicIn.Displayable == 1)
                {
                    GetResults(topicId, styleParser.Time, ref results);
                }
                else
                {
                    GetResults(topicId, -1 * LvSessionController.dataStoreTime, ref results);
                }

                topicOuts.Add(new TopicOut(topicId, results));
            }
        }

        private void GetResults(int topicId, int constraint, ref List<Result> results)
        {
            // A topic with no queue gets an empty result list rather than an error entry.
            if (!topicsData.ContainsKey(topicId))
            {
                return;
            }
            // The left side is the negated age in seconds: 5000 ms old gives -5. With a limit of 0
            // every past result passes and the last one in the queue wins. With dataStoreTime 60
            // the limit is -60, so a result 70 s old passes (-70) and one 10 s old does not (-10).
            var result = topicsData[topicId].LastOrDefault(x => ((x.CollectTime - Util.GetCurrentTimeMillis) / 1000) <= constraint);

            // When nothing matches, LastOrDefault returns a default Result with both fields null,
            // which is then marked as not yet collected.
            if (result.Value == null && result.Error == null)
            {
                result.Error = LvError.ERROR_NOT_YET_COLLECTED;
            }
            results.Add(result);
        }

        void OnFeed(List<TopicOut> topicOuts, string style, ILvSessionController sessionController)
        {
            var message = new LvFeed(SessionId, LvFeed.MODE_RESP, style, topicOuts);
            message.Process(sessionController);
        }
    }
}
