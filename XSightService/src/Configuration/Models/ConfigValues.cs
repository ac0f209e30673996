/*
 * One named config entry; a null isEnabled is left out of the JSON, and lookups treat it as
 * enabled.
 */
using Newtonsoft.Json;

namespace XSightService.Configuration.Models;

public class ConfigValues
{
    [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
    public bool? isEnabled;
    [JsonProperty("name")]
    public string? name;
    [JsonProperty("value")]
    public string? value;
}
