/*
 * One device entry in a feed, holding the device ID, an optional device name and the topic list.
 * The constructor fills the entry from McUtils.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Utils;
using XSightService.Utils;

namespace XSightService.LiveView.Models
{
    public struct DeviceList : IJson
    {
        public DeviceList(List<TopicOut> topicOuts, bool addDeviceName)
        {
            // Sets every field before the properties are assigned, as a struct constructor
            // requires. DeviceName therefore stays null when no name is requested, and its JSON
            // setting leaves dName out.
            this = default;
            if (addDeviceName)
            {
                DeviceName = McUtils.GetDeviceName();
            }
            // Unlike the name, the device ID is always set.
            DeviceId = McUtils.GetDeviceId();
            TopicList = topicOuts;
        }

        /// <summary>
        /// Device name
        /// </summary>
        [JsonProperty(PropertyName = "dName", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceName { get; set; }

        /// <summary>
        /// Device ID. SN for MC is used.
        /// </summary>
        [JsonProperty(PropertyName = "dId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// List of topic values
        /// </summary>
        [JsonProperty(PropertyName = "tLst")]
        public List<TopicOut> TopicList { get; set; }

        public string ToJson()
        {
            return JsonUtils.ToJson(this);
        }
    }
}
