using DataStore.GlobalSettingsRaws;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Models;

namespace XSightService.Configuration.Managers;

/// <summary>
/// The XSight server connection ("xasCfg").
/// </summary>
public class MessengerConfigManager : BaseConfigManager<MessengerConfig>
{
    /// <summary>
    /// The type key passed to the base picks which stored configuration this manager reads.
    /// </summary>
    public MessengerConfigManager() : base(ConfigTypes.XAS_CFG)
    {
    }

    protected override MessengerConfig Parse(List<JObject> payload)
    {
        return new MessengerConfig(ToConfigValues(payload));
    }
}
