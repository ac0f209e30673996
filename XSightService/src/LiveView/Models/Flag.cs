using Newtonsoft.Json;

namespace XSightService.LiveView.Models
{
    /// <summary>
    /// Flag payload from a device flag message. FlagList is a single Result, and its Value becomes
    /// the notification text.
    /// </summary>
    public class Flag
    {
        /// <summary>
        /// Flag ID. Topic ID can be used.
        /// </summary>
        [JsonProperty(PropertyName = "fId")]
        public string FlagId { get; set; }

        /// <summary>
        /// Flag index
        /// </summary>
        [JsonProperty(PropertyName = "fIdx")]
        public string FlagIdx { get; set; }

        /// <summary>
        /// List of flag values and timestamps.
        /// Min number of entries is 1. Max number of entries is 60.
        /// 
        /// Can be null, returning flag value will remove the flag state.
        /// </summary>
        [JsonProperty(PropertyName = "fLst")]
        public Result FlagList { get; set; }
    }
}
