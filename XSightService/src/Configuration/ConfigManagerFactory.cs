/*
 * Maps a config type key to a config manager that is created on first request and cached, so each
 * key yields the same manager until Dispose clears the cache. Unknown keys give null, and the
 * generic overload also gives null when the cached manager is not of the requested type.
 */
using DataStore.Utils;
using XSightService.Configuration.Interfaces;
using XSightService.Configuration.Managers;
using XSightService.Collectors;

namespace XSightService.Configuration;

public static class ConfigManagerFactory
{
    private static readonly Dictionary<string, IConfigManager> CONFIG_MAP = new();

    public static IConfigManager? GetInstance(string type)
    {
        switch (type)
        {
            case "prof":
                return GetOrCreate<AgentConfigManager>(type);
            case "xasCfg":
                return GetOrCreate<MessengerConfigManager>(type);
            case "cookCfg":
                return GetOrCreate<CookConfigManager>(type);
            case "lvCfg":
                return GetOrCreate<LvConfigManager>(type);
            case "sysBILst":
                return GetOrCreate<AppExceptionManager>(type);
            default:
                return null;
        }
    }

    public static T? GetInstance<T>(string type) where T : class, IConfigManager
    {
        return GetInstance(type) as T;
    }

    private static IConfigManager GetOrCreate<T>(string type) where T : IConfigManager, new()
    {
        if (!CONFIG_MAP.ContainsKey(type))
        {
            // A manager is created only on the first request for its key; two calls with "prof"
            // return the same AgentConfigManager.
            CONFIG_MAP[type] = new T();
        }
        return CONFIG_MAP[type];
    }

    public static void Dispose()
    {
        CONFIG_MAP.Clear();
    }
}
