using Newtonsoft.Json;
using XSightService.Utils;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Models
{
    public struct Result : IJson
    {
        [JsonIgnore]
        public long CollectTime { get; set; }

        /// <summary>
        /// For a past CollectTime this is zero or positive. Collected 5000 ms ago gives 5, and
        /// division truncates toward zero, so 4999 ms ago gives 4.
        /// </summary>
        private int time { get => (int) ((Util.GetCurrentTimeMillis - CollectTime) / 1000); }

        public Result(object value)
        {
            // Assigns every member first; the constructor then sets either Value or Error, never
            // both.
            this = default;
            CollectTime = Util.GetCurrentTimeMillis;
            if (value is LvError error) {
                Error = error.code;
            }
            else
            {
                Value = value;
            }
        }

        /// <summary>
        /// Time of value.
        /// Time is represented as the number of seconds before device's current time.
        /// 0 == just now.
        /// 5 == 5 seconds ago.
        /// The collect time is based on the device's timezone.
        /// Only send time that have decimal part of zero.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public int Time => time;

        /// <summary>
        /// Value of topic.
        /// Only send values with decimal part of zero.
        /// e.g 5.0, 10, 100.0, "A"
        /// </summary>
        [JsonProperty(PropertyName = "v")]
        public object Value { get; set; }

        /// <summary>
        /// Error code
        /// </summary>
        [JsonProperty(PropertyName = "err", NullValueHandling = NullValueHandling.Ignore)]
        public object Error { get; set; }

        public string ToJson()
        {
            return JsonUtils.ToJson(this);
        }
    }
}
