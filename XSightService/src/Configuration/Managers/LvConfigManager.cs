using DataStore.GlobalSettingsRaws;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Models;

namespace XSightService.Configuration.Managers;

/// <summary>
/// Live View settings ("lvCfg").
/// </summary>
public class LvConfigManager : BaseConfigManager<LvConfig>
{
    /// <summary>
    /// The type key passed to the base picks which stored configuration this manager reads.
    /// </summary>
    public LvConfigManager() : base(ConfigTypes.LIVE_VIEW)
    {
    }

    protected override LvConfig Parse(List<JObject> payload)
    {
        return new LvConfig(ToConfigValues(payload));
    }
}
