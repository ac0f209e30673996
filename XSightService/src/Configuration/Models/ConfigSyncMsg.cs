/*
 * JSON message shapes for config synchronisation, using short wire names. One message carries the
 * device id, config ids, a bId list and config diffs; each diff adds or removes a list of objects
 * for a config id and type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XSightService.Configuration.Models;

public class ConfigDiff
{
    /// <summary>
    /// These are the values expected in a diff's op field.
    /// </summary>
    public const string OP_REMOVE = "rm";
    public const string OP_ADD = "add";

    [JsonProperty("cId")]
    public string? configId { get; set; }
    [JsonProperty("type")]
    public string? type { get; set; }
    [JsonProperty("op")]
    public string? operation { get; set; }
    [JsonProperty("obj")]
    public List<JObject>? payload { get; set; }
}

public class ConfigSyncMsg
{
    public bool isNotify;

    [JsonProperty("bId")]
    public List<int> bId { get; set; } = new();

    public ConfigSyncMsg(string deviceId, IEnumerable<string> configIds)
    {
        DeviceId = deviceId;
        ConfigIds = configIds;
    }

    /// <summary>
    /// This parameterless form lets JSON deserialization create instances with an empty id and id
    /// list, while ConfigDiffs stays null until it is assigned.
    /// </summary>
    public ConfigSyncMsg()
    {
        DeviceId = "";
        ConfigIds = new List<string>();
    }

    [JsonProperty("dId")]
    public string DeviceId { get; set; }

    [JsonProperty("cIds")]
    public IEnumerable<string> ConfigIds { get; set; }

    [JsonProperty("cDiff")]
    public List<ConfigDiff> ConfigDiffs { get; set; }
}
