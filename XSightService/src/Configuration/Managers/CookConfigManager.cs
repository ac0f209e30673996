using DataStore.GlobalSettingsRaws;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Models;

namespace XSightService.Configuration.Managers;

/// <summary>
/// Cook timings ("cookCfg").
/// </summary>
public class CookConfigManager : BaseConfigManager<CookConfig>
{
    /// <summary>
    /// The type key passed to the base picks which stored configuration this manager reads.
    /// </summary>
    public CookConfigManager() : base(ConfigTypes.COOK_CFG)
    {
    }

    protected override CookConfig Parse(List<JObject> payload)
    {
        return new CookConfig(ToConfigValues(payload));
    }
}
