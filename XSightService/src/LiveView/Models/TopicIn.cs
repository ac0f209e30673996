using Newtonsoft.Json;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Models
{
    /// <summary>
    /// Topic definition as received from the console. The JsonProperty names are the wire keys, so
    /// a property can be renamed but changing a PropertyName stops that field from being read.
    /// </summary>
    public class TopicIn : IJson
    {
        /// <summary>
        /// Topic ID
        /// </summary>
        [JsonProperty(PropertyName = "tId")]
        public int Id { get; set; }

        /// <summary>
        /// Data type
        /// 1: int
        /// 2: float
        /// 3: string
        /// 4: boolean
        /// </summary>
        [JsonProperty(PropertyName = "dtyp")]
        public int DataType { get; set; }

        /// <summary>
        /// Message ID
        /// </summary>
        [JsonProperty(PropertyName = "mId")]
        public int MessageId { get; set; }

        /// <summary>
        /// Displayable
        /// Zero or 1
        /// </summary>
        [JsonProperty(PropertyName = "disp")]
        public int Displayable { get; set; }

        /// <summary>
        ///  XTS, SNAP, JSON
        /// </summary>
        [JsonProperty(PropertyName = "typ")]
        public string Source { get; set; }

        /// <summary>
        /// value key
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Program ID only for XTS, SNAP topics
        /// </summary>
        [JsonProperty(PropertyName = "pid")]
        public string ProgramId { get; set; }

        /// <summary>
        /// Message definition only for XTS, SNAP topics
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public string Message { get; set; }

        /// <summary>
        /// Update frequency
        /// samples/sec
        /// </summary>
        [JsonProperty(PropertyName = "fr")]
        public int Frequency { get; set; }

        /// <summary>
        /// Significant changes
        /// </summary>
        [JsonProperty(PropertyName = "sc")]
        public int SignificantChange { get; set; }

        /// <summary>
        /// Path to the JSON file only for JSON topics
        /// </summary>
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Location fencing to select the geotabs.
        /// The numbers are sent in string format.
        /// "loc":["44000000", "-80000000", "43000000", "-79000000"]
        /// </summary>
        [JsonProperty(PropertyName = "loc")]
        public IList<int> Fence { get; set; }

        /// <summary>
        /// Error flag
        /// </summary>
        [JsonProperty(PropertyName = "eFlg")]
        public int ErrorFlag { get; set; }

        public string ToJson()
        {
            return JsonUtils.ToJson(this);
        }

        public bool IsDisplayTopic()
        {
            // Only exactly 1 counts as displayable; 0, 2 or any other value is treated as not
            // displayable.
            return Displayable == 1;
        }

        // XTS: progId
        // SNAP: progId
        // JSON: path
        public string GetSourceIdentifier()
        {
            // XTS and SNAP both use ProgramId as the identifier and JSON uses Path. Source is
            // matched case-sensitively, so "xts" does not match.
            switch (Source)
            {
                case "XTS":
                    return ProgramId;
                case "SNAP":
                    return ProgramId;
                case "JSON":
                    return Path;
                default:
                    // Any other Source, including null, throws with the unknown value; callers
                    // must expect this for topics outside the three listed sources.
                    throw new System.Runtime.CompilerServices.SwitchExpressionException(Source);
            }
        }
    }
}
