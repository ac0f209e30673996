using DataStore.GlobalSettingsRaws;
using Newtonsoft.Json.Linq;
using XSightService.Messengers.models;

namespace XSightService.Configuration.Managers;

/// <summary>
/// The system and bloatware app-exception list ("sysBILst"), one {packageId, send} per entry. With
/// no list held, the config is empty, so applying it empties the stored exceptions.
/// </summary>
public class AppExceptionManager : BaseConfigManager<List<AppException>>
{
    public AppExceptionManager() : base(ConfigTypes.APP_EXCEPTION)
    {
    }

    protected override List<AppException> Parse(List<JObject> payload)
    {
        return payload.Select(it => it.ToObject<AppException>()!).ToList();
    }
}
