/*
 * A serializable topic entry that pairs a topic ID with its results, used as the topic list inside
 * DeviceList.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Models
{
    public struct TopicOut : IJson
    {
        public TopicOut(int tId, List<Result> valueList)
        { 
            Id = tId;
            // The list reference is stored as given, so later changes to that list appear in this
            // entry's vlist.
            this.valueList = valueList;
        }

        /// <summary>
        /// Topic ID
        /// </summary>
        [JsonProperty(PropertyName = "tId")]
        public int Id { get; set; }

        /// <summary>
        /// List of data.
        /// null and remove
        /// </summary>
        [JsonProperty(PropertyName = "vlist")]
        public List<Result> valueList { get; set; }

        /// <summary>
        /// Serializes through JsonUtils, so the JSON property names above apply.
        /// </summary>
        public string ToJson()
        {
            return JsonUtils.ToJson(this);
        }
    }
}
