/*
 * Serves live-view topics by asking one per-program socket for every topic's key in a single
 * request, then notifying the session stored at Start with a value or error for each topic id. The
 * sessions overload of Collect does nothing, and all work happens in the topic-list overload. When
 * connecting fails, FetchData returns an LvError and every topic receives it. Otherwise GetResult
 * passes values of data type 24 through as they are and requires all other values to parse as a
 * long.
 */
using DataStore.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.XTSocket.Ipc.models;
using XSightService.Collectors.Utils;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public class LvXtSocketMonitor : BaseMonitor
    {
        private const string TAG = "LvXtSocketMonitor";
        public const string TYPE = "XTS";
        public const string TYPE_SNAP = "SNAP";

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
            Session = session;
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
        }

        public override void Collect(List<TopicIn> topicIns)
        {
            var response = FetchData(topicIns);
            var results =  GetResult(ref response, topicIns);

            foreach (var item in topicIns)
            {
                // After a failed fetch GetResult returns an empty dictionary, so indexing results
                // would throw; the shared error is sent instead.
                if (response is LvError)
                    Session.Notify(item.Id, response);
                else
                    Session.Notify(item.Id, results[item.Id]);
            }
        }

        private static Dictionary<int, object> GetResult(ref dynamic response, List<TopicIn> topicIns)
        {
            Dictionary<int, object> dict = new Dictionary<int, object>();

            foreach (var item in topicIns)
            {
                if (response is not LvError)
                {
                    dict[item.Id] = GetParseValue(item.DataType, response[item.Key]);
                    // Non-24 empty values already fail parsing and keep InvalidType, so in effect
                    // this turns empty type-24 values into NoData.
                    if (dict[item.Id] is not LvError && Convert.ToString(response[item.Key]) == "")
                    {
                        dict[item.Id] = new LvError(LvErrorCode.NoData);
                    }
                }
            }

            return dict;
        }

        private static dynamic GetParseValue(int dataType, dynamic value)
        {
            if (dataType != 24 && value is not LvError)
                return GetIntValue(value);
            else
                return value;
        }

        private static dynamic GetIntValue(dynamic value)
        {
            dynamic val = value.ToString();

            try
            {
                // The parsed number is discarded and the original value is returned unchanged, so
                // a string "42" stays a string.
                long.Parse(val);
                return value;
            }
            catch
            {
                return new LvError(LvErrorCode.InvalidType);
            }
        }

        private dynamic FetchData(List<TopicIn> topicIns)
        {
            List<Request> reqList = topicIns.Select(it => new Request(it.Key, null)).ToList();
            // Only the first topic's ProgramId chooses the socket, and an empty list makes First
            // throw.
            var socketWrapper = new LvSocketWrapper(topicIns.First().ProgramId);
            if (!socketWrapper.Connect()) return new LvError(LvErrorCode.FailToConnect);

            return socketWrapper.RequestData(reqList);
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }
}
