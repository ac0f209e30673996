/*
 * Serves live-view topics whose values come from one JSON file on the device. Collect reads and
 * parses the file once, looks up each topic's Key in it, converts the text by data type and then
 * notifies the session once per topic id. Start must run before Collect, since Collect uses the
 * stored Session. A missing or unparsable file becomes one LvError sent to every topic, while
 * lookup or conversion failures become per-key LvError values.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public class LvJsonMonitor : BaseMonitor
    {
        private const string TAG = "LvJsonMonitor";
        public const string TYPE = "JSON";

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
            // The result is dynamic so the same variable can be tested as an LvError or indexed as
            // the result dictionary.
            dynamic data = FetchData(topicIns);
            foreach (var topicIn in topicIns) // Send per topic
            {
                if (data is LvError)
                    Session.Notify(topicIn.Id, data);
                else
                    Session.Notify(topicIn.Id, data[topicIn.Key]);
            }
        }

        private static object FetchData(List<TopicIn> topicIns)
        {
            // Every topic in the list is read from this first topic's path, and First throws if
            // the list is empty.
            var fileName = topicIns.First().Path;
            var result = new Dictionary<string, object>();
            if (!File.Exists(fileName))
            {
                Log.E(TAG, $"JSON file {fileName} NOT FOUND on device");
                return new LvError(LvError.ERROR_FAILED_TO_READ_FILE);
            }

            JObject json;
            try
            {
                json = JObject.Parse(File.ReadAllText(fileName));
            }
            catch (JsonException)
            {
                return new LvError(LvError.ERROR_FAILED_TO_PARSE_JSON);
            }
            foreach (var topicIn in topicIns)
            {
                var value = GetJsonValue(json, topicIn.Key!);
                if (value is LvError)
                {
                    result[topicIn.Key!] = value;
                    continue;
                }

                // Results are keyed by Key, so two topics with the same Key share one entry and
                // both receive it.
                result[topicIn.Key!] = GetParseValue(topicIn.DataType, (string)value);
            }
            return result;
        }

        private static object GetJsonValue(JObject json, string key)
        {
            try
            {
                // SelectToken treats the key as a JSON path and throws JsonException for a bad
                // path or several matches, while an object or array token yields its JSON text.
                var value = json.SelectToken(key)?.ToString();
                if (value == null)
                    return new LvError(LvError.ERROR_FIELD_TYPE_IS_WRONG_OR_MISSING);
                return value;
            }
            catch (JsonException)
            {
                return new LvError(LvError.ERROR_FAILED_TO_PARSE_JSON);
            }
        }

        private static object GetParseValue(int dataType, string value)
        {
            // Type 24 keeps the raw text and any other type must parse as a long, so "42" gives 42
            // while "4.2" gives a mismatched-datatype error.
            if (dataType == 24)
                return value;
            return GetIntValue(value);
        }

        private static object GetIntValue(string value)
        {
            try
            {
                return long.Parse(value);
            }
            catch
            {
                return new LvError(LvError.ERROR_MISMATCHED_DATATYPE);
            }
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }
}
