/*
 * Tracks one live-view session: it holds the session's standard and custom topics, takes values
 * reported through Notify, keeps only the ones that are due and have changed enough, and sends
 * them as feeds through the session controller. A collection round is OnPreCollect, then the
 * standard and custom collectors, then OnPostCollect, which is the order DoDispTopicsCollect
 * follows. Kept results pile up per topic in topicsData and are trimmed by age after each sent
 * feed. prevTopicValue holds the last kept result per topic for the due-time and change checks.
 * OnStart must run before any feed, since it supplies the controller and sets the running flag;
 * pause, resume and the location fence toggle that flag.
 */
using DataStore.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Log = DataStore.Utils.Log;
using XSightService.Cookers.Location;
using XSightService.Controllers;
using XSightService.LiveView.Enums;
using XSightService.LiveView.Handler;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Messages;
using XSightService.LiveView.Models;
using XSightService.LiveView.Monitors;
using XSightService.LiveView.Utils;
using XSightService.Utils;
 
namespace XSightService.LiveView
{ 
    public class LvSession : ILvSession, INotify, IDisposable
    {
        private const string Tag = nameof(LvSession);
        private readonly LvStart lvStart;
        private ILvSessionController sessionController;
        private bool isRunning;
        private string viewStatus;

        private LocationDetails locationDetails;
        /// <summary>
        /// Topics with ids below 40 go here and custom topics in the next map; a duplicate id in
        /// lvStart.Topics overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<int, TopicIn> standardTopics = new();
        private readonly Dictionary<int, TopicIn> customTopics = new();
        /// <summary>
        /// History of kept results per topic, oldest first, so purging can drop entries from the
        /// front.
        /// </summary>
        private Dictionary<int, Queue<Result>> topicsData = new();
        /// <summary>
        /// Last kept result per topic; when a topic has no entry, its next value is always kept.
        /// </summary>
        private readonly Dictionary<int, Result> prevTopicValue = new();

        /// <summary>
        /// Results kept during the current round for display topics only; cleared by OnPreCollect
        /// and sent by OnPostCollect.
        /// </summary>
        private readonly Dictionary<int, Result> displayTopicsValue =
            new();
        /// <summary>
        /// Picks the response-style first feed; set again on resume.
        /// </summary>
        private bool isFirstFeed = true;

        public LvSession(LvStart lvStart)
        {
            this.lvStart = lvStart;

            foreach (var t in lvStart.Topics)
            {
                if (t.Id < 40)
                {
                    // Standard topics are forced to ErrorFlag 1, so their LvError values are kept
                    // rather than nulled in ProcessTopicValue.
                    t.ErrorFlag = 1;
                    standardTopics[t.Id] = t;
                }
                else
                {
                    customTopics[t.Id] = t;
                }
            }

            // Kept as requested when lvStart.Topics already holds id 10.
            standardTopics.TryAdd(EventMonitor.TID, EventMonitor.TOPIC_IN);
        }

        public int GetViewId() => lvStart.ViewId;

        public string GetViewName() => lvStart.ViewName;
        public string GetViewStatus() => viewStatus;
        public long GetStartTime() => lvStart.startTime;

        public Dictionary<int, TopicIn>.KeyCollection GetStandardTopicIds() => standardTopics.Keys;

        public Dictionary<int, TopicIn>.KeyCollection GetCustomTopicIds() => customTopics.Keys;
        public Dictionary<int, TopicIn> GetStandardTopics() => standardTopics;
        public Dictionary<int, TopicIn> GetCustomTopics() => customTopics;

        /// <summary>
        /// Seeds history only for this session's standard topics; ids it does not hold are skipped.
        /// </summary>
        public void CopyDefaultTopicsData(Dictionary<int, Queue<Result>> defaultTopicData)
        {
            foreach (var pair in defaultTopicData.Where(pair => 
                standardTopics.ContainsKey(pair.Key)))
            {
                // A new queue per topic, so later enqueues and purges here leave the caller's
                // queues untouched.
                topicsData[pair.Key] = new Queue<Result>(pair.Value);
            }
        }

        /// <summary>
        /// Returns the live maps, not copies, so callers see later changes.
        /// </summary>
        public Dictionary<int, Queue<Result>> GetTopicsData() => topicsData;

        public Dictionary<int, Result> GetPrevValues() => prevTopicValue;

        public void OnStart(ILvSessionController sessionController)
        {
            Log.D(Tag, $"{nameof(OnStart)} {lvStart.SessionId}");

            this.sessionController = sessionController;
            isRunning = true;
            viewStatus = lvStart.State;
        }

        public void OnStop()
        {
            Log.D(Tag, $"{nameof(OnStop)} {lvStart.SessionId}");
            isRunning = false;
            // Dispose only suppresses finalization; the maps are left as they are.
            Dispose();
        }

        public void OnPause(string state)
        {
            Log.D(Tag, $"{nameof(OnPause)} {lvStart.SessionId}");

            // While paused, values are still collected and stored, but OnPostCollect sends
            // nothing.
            isRunning = false;
            viewStatus = state;
        }

        public void OnResume(string state)
        {
            Log.D(Tag, $"{nameof(OnResume)} {lvStart.SessionId}");

            isFirstFeed = true;
            isRunning = true;
            // With no previous values, every topic counts as due and changed on the first round
            // after resume.
            prevTopicValue.Clear();
            viewStatus = state;
        }

        public void DoDispTopicsCollect()
        {
            OnPreCollect();
            CollectStdDispData();
            CollectCustomData(displayTopicOnly: true);
            OnPostCollect();
        }

        public void OnPreCollect()
        {
            displayTopicsValue.Clear();
        }

        public void OnPostCollect()
        {
            // Nothing is sent, and nothing is purged, when the round kept no display values or the
            // session is not running.
            if (displayTopicsValue.Count == 0 || !isRunning)
            {
                return;
            }

            if (isFirstFeed)
            {
                // isFirstFeed is still true here, and OnFeed passes it into the LvFeed before it
                // is cleared on the next line.
                OnFeed(displayTopicsValue.ToTopicList(), LvFeed.MODE_RESP, LvFeed.STYLE_0_DISP_DEV);
                isFirstFeed = false;
            }
            else
            {
                OnFeed(displayTopicsValue.ToTopicList(), LvFeed.MODE_NOTIFY, LvFeed.STYLE_0_SDISP_DEV);
            }
            
            // Old history is trimmed only after a feed has gone out.
            PurgeOldData();
        }

        private void PurgeOldData()
        {
            foreach (var (key, value) in topicsData)
            {
                var valueCopy = value;
                // PurgeCollection may swap in a new queue through ref, so the result is written
                // back under the same key.
                PurgeCollection(ref valueCopy);
                topicsData[key] = valueCopy;
            }
        }

        private void OnFeed(List<TopicOut> topicOuts, string mode, string style)
        {
            var lvFeed = new LvFeed(lvStart.SessionId, mode, style, topicOuts, isFirstFeed);
            lvFeed.Process(sessionController);
        }
        
        private void OnFeedOutside()
        {
            // The outside-fence feed is a single topic 0 with an empty result list.
            var topicOuts = new List<TopicOut>
            {
                new(0, new List<Result>())
            };
            OnFeed(topicOuts, LvFeed.MODE_NOTIFY, LvFeed.STYLE_0_SDISP_DEV);
        }
        
        private void ProcessTopicValue(int tId, dynamic value)
        {
            Log.V(Tag, $"ProcessTopicValue: {tId}:" + value);
            if (!ContainsTopic(tId, out var topic)) return;
            
            // value is dynamic, so the call to CheckFence, which takes a string, is bound at run
            // time.
            if (tId == LocationMonitor.TID && value is not LvError) CheckFence(topic, value);

            // For a topic whose ErrorFlag is not 1, an error is stored as a null value.
            if (value is LvError && topic.ErrorFlag != 1) value = null;

            var isPrevValueAbsent = !IsPrevValuePresent(topic, out var prevValue);
            // && binds tighter than ||, so a topic with no previous value is always saved;
            // otherwise it must be both due and significantly changed.
            if (isPrevValueAbsent || IsTimeToPushData(topic, prevValue) &&
                IsSignificantChange(prevValue, value, topic))
            {
                SaveData(tId, value, topic);
            }
        }

        private void SaveData(int tId, dynamic value, TopicIn topic)
        {
            if (tId == LocationMonitor.TID) Log.D(Tag, "SaveData " + value);
            SaveValue(tId, value, out Result result);

            // Every kept value goes into history, but only display topics reach the next feed.
            if (topic.IsDisplayTopic())
            {
                displayTopicsValue[tId] = result;
            }
        }

        private void SaveValue(int tId, dynamic value, out Result result)
        {
            result = new Result(value);
            if (topicsData.TryGetValue(tId, out var queue))
            {
                queue.Enqueue(result);
            }
            else
            {
                topicsData[tId] = new Queue<Result>(new[] { result });
            }

            Log.V(Tag, $"SaveValue: {topicsData[tId].Count}");
            // The previous value is updated only when a value is kept, so the change check
            // compares against the last kept value, not the last one reported.
            prevTopicValue[tId] = result;
        }

        private void PurgeCollection(ref Queue<Result> value)
        {
            Log.V(Tag, $"PurgingOldData for session: {lvStart.SessionId}");
            // Counts old entries from the front and stops at the first one that is recent enough;
            // later entries are not checked.
            var skipCount = 0;
            for (; skipCount < value.Count && CanDataBePurged(value, skipCount); skipCount++)
            {
            }

            if (skipCount > 0)
            {
                // Example: with dataStoreTime 60, entries aged 70 s and 65 s followed by one aged
                // 10 s give skipCount 2, so only the last one stays.
                value = new Queue<Result>(value.Skip(skipCount));
            }
            Log.V(Tag, $"PostCount: {value.Count} skipped {skipCount} items");
        }

        private static bool CanDataBePurged(IReadOnlyCollection<Result> queue, int index)
        {
            var currTime = Util.GetCurrentTimeMillis;
            // Age in milliseconds, currTime minus CollectTime; dataStoreTime is in seconds, hence
            // the 1000 factor.
            var time = -1L * (queue.ElementAt(index).CollectTime - currTime);
            return time > 1000 * LvSessionController.dataStoreTime;
        }

        public void CollectStdDispData()
        {
            // Standard monitors collect for a collection of sessions; here it holds only this one.
            var sessions = new Dictionary<int, ILvSession> { { lvStart.SessionId, this } };

            foreach (var tId in standardTopics.Keys)
            {
                // Only display topics are collected here; each monitor is looked up by the topic
                // id and gets this session, as INotify, through Start.
                if (!standardTopics[tId].IsDisplayTopic()) continue;
                
                var monitor = BaseMonitor.Get(tId);
                monitor.Start(this);
                monitor.Collect(sessions.Values);
            }
        }

        public void CollectCustomData(bool displayTopicOnly)
        {
            // Custom topics that share a source identifier go to one monitor call, and each group
            // runs as its own task.
            var identifiersAndTopicsMap = GetIdentifiersAndTopicsMap(displayTopicOnly);
            var asyncTasks = new List<Task>();
            foreach (var topicIns in identifiersAndTopicsMap.Values)
            {
                var task = Task.Run(() => { CollectCustomDataAsync(topicIns); });
                asyncTasks.Add(task);
            }

            // Blocks until every group has finished, so all Notify calls from the tasks are done
            // before OnPostCollect runs.
            Task.WaitAll(asyncTasks.ToArray());
        }

        private void CollectCustomDataAsync(List<TopicIn> topicIns)
        {
            // All topics in a group share a source identifier, so the first topic's Source picks
            // the monitor.
            var monitor = BaseMonitor.Get(topicIns.First().Source);
            monitor.Start(this);
            monitor.Collect(topicIns);
        }

        private Dictionary<string, List<TopicIn>> GetIdentifiersAndTopicsMap(bool displayTopicOnly)
        {
            var identifiersAndTopicsMap = new Dictionary<string, List<TopicIn>>();

            foreach (var topic in customTopics.Values)
            {
                if (displayTopicOnly && !topic.IsDisplayTopic()) continue;
                var isPrevValueAbsent = !IsPrevValuePresent(topic, out var prevValue);
                // Topics that already have a value but are not yet due are not collected this
                // round.
                if (!isPrevValueAbsent && !IsTimeToPushData(topic, prevValue)) continue;
                
                var key = topic.GetSourceIdentifier();
                if (identifiersAndTopicsMap.TryGetValue(key, out var value))
                {
                    value.Add(topic);
                }
                else
                {
                    identifiersAndTopicsMap[key] = new List<TopicIn> { topic };
                }
            }

            return identifiersAndTopicsMap;
        }

        public void Notify(int topicId, dynamic data)
        {
            // Custom sources are collected by parallel tasks, and each notifies here.
            lock (topicsData)
            {
                ProcessTopicValue(topicId, data);
            }
        }

        private bool ContainsTopic(int tId, out TopicIn topicIn)
        {
            // Standard topics are searched first, so an id in both maps resolves to the standard
            // topic.
            return standardTopics.TryGetValue(tId, out topicIn) || customTopics.TryGetValue(tId, out topicIn);
        }

        private void CheckFence(TopicIn topic, string value)
        {
            // A value that does not parse as a coordinate leaves the fence state untouched.
            if (!Coordinate.TryParse(value, out var location)) return;

            locationDetails.FenceStatus = RectangularGeoFence.GeoFenceCheck(topic.Fence, location);
            Log.V(Tag, $"Current Location: {locationDetails.FenceStatus}");

            // DataSent records that the outside feed has been sent, so each move across the fence
            // acts only once; any other status does nothing.
            switch (locationDetails.FenceStatus)
            {
                case FenceStatus.OUTSIDE:
                    if (!locationDetails.DataSent)
                    {
                        SetFence(false);
                    }

                    break;
                case FenceStatus.INSIDE:
                    if (locationDetails.DataSent)
                    {
                        SetFence(true);
                    }

                    break;
            }
        }

        private void SetFence(bool value)
        {
            // Leaving the fence stops feeds and sends one empty feed; coming back clears previous
            // values so every topic is sent again.
            locationDetails.DataSent = !value;
            isRunning = value;

            if (value)
            {
                prevTopicValue.Clear();
                return;
            }

            OnFeedOutside();
        }

        private bool IsPrevValuePresent(TopicIn topic, out Result prevValue)
        {
            return prevTopicValue.TryGetValue(topic.Id, out prevValue);
        }

        private bool IsTimeToPushData(TopicIn topic, Result prevValue)
        {
            // Rounded to whole seconds: a tick a few ms under Frequency s after the last push is due.
            var timeInSecs = (int)Math.Round((Util.GetCurrentTimeMillis - prevValue.CollectTime) / 1000.0);
            return timeInSecs >= topic.Frequency;
        }

        private bool IsSignificantChange(Result prevValue, dynamic currentValue, TopicIn topic)
        {
            // When the previous result's Time is above dataStoreTime, any new value counts as a
            // change.
            if (prevValue.Time > LvSessionController.dataStoreTime) return true;
            
            return currentValue switch
            {
                LvError => !Equals(currentValue.code, prevValue.Error),
                null => currentValue != prevValue.Value,
                _ => topic.Id == LocationMonitor.TID
                         ? IsLocationSignificantChanged(prevValue, currentValue, topic)
                         : StandardSignificantChange(prevValue, currentValue, topic)
            };
        }

        private static bool StandardSignificantChange(Result prevValue, dynamic currentValue, TopicIn topic)
        {
            if (prevValue.Value == null) return true;
            // String values are compared as text against the previous value's ToString.
            if (currentValue is string) return prevValue.Value.ToString() != currentValue;
            // Other values are compared as longs against SignificantChange; example: 100 then 103
            // with tolerance 5 gives a difference of 3, so no change.
            return LvSession.IsSignificantChange(Convert.ToInt64(prevValue.Value), currentValue, topic.SignificantChange);
        }

        private bool IsLocationSignificantChanged(Result prevValue, string currentValue, TopicIn topic)
        {
            if (prevValue.Value == null) return true;
            // Location values are compared as strings by LocationUtils using the topic's
            // SignificantChange.
            return LocationUtils.Compare(prevValue.Value.ToString(), currentValue, topic.SignificantChange);
        }

        private static bool IsSignificantChange(long valueA, long valueB, int tolerance)
        {
            var diff = Math.Abs(valueA - valueB);
            // The tolerance is inclusive: a difference equal to it counts as a change.
            return diff >= tolerance;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
