using DataStore.GlobalSettingsRaws;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Models;

namespace XSightService.Configuration.Managers;

/// <summary>
/// The profile ("prof"): collector period, location limits, upload flags and watchlist
/// thresholds.
/// </summary>
public class AgentConfigManager : BaseConfigManager<AgentConfig>
{
    public AgentConfigManager() : base(ConfigTypes.PROFILE)
    {
    }

    protected override AgentConfig Parse(List<JObject> payload)
    {
        return new AgentConfig(ToConfigValues(payload));
    }
}
