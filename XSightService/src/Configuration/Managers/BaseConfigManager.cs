using DataStore;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Interfaces;
using XSightService.Configuration.Models;
using XSightService.Utils;

namespace XSightService.Configuration.Managers;

/// <summary>
/// Keeps the rows of one config type in ConfigRaws and holds the config built from the newest of
/// them. Install and Uninstall only stage row changes on the caller's context; Commit rebuilds the
/// config once the context has saved them. With no row of the type, the config is built from an
/// empty list, i.e. its defaults.
/// </summary>
public abstract class BaseConfigManager<T> : IConfigManager
{
    private const string TAG = "BaseConfigManager";
    private readonly string type;

    public T config { get; private set; }

    protected BaseConfigManager(string type)
    {
        this.type = type;
        config = Load();
    }

    protected abstract T Parse(List<JObject> payload);

    public void Install(XSightDbContext db, ConfigDiff configDiff)
    {
        // The payload is stored as the server sent it, so Load parses it the same way after a
        // restart.
        var payload = JsonConvert.SerializeObject(configDiff.payload ?? new List<JObject>());
        db.ConfigRaws.InsertOrReplace(new ConfigRaw(Util.GetCurrentTimeMillis, configDiff.configId!, type, payload));
    }

    public void Uninstall(XSightDbContext db, ConfigDiff configDiff, ConfigRaw raw)
    {
        db.ConfigRaws.Remove(raw);
    }

    public void Commit()
    {
        config = Load();
    }

    private T Load()
    {
        using var db = new XSightDbContext();
        var raw = db.ConfigRaws.GetLatestForType(type);
        var payload = raw == null
            ? new List<JObject>()
            : JsonConvert.DeserializeObject<List<JObject>>(raw.Payload) ?? new List<JObject>();
        try
        {
            return Parse(payload);
        }
        catch (Exception e)
        {
            // A value that does not convert (e.g. "abc" for a number) falls back to the defaults
            // rather than failing every reader of the config.
            Log.E(TAG, $"{type} config {raw?.ConfigId} unreadable, using defaults: {e.Message}");
            return Parse(new List<JObject>());
        }
    }

    protected static List<ConfigValues> ToConfigValues(List<JObject> payload)
    {
        return payload.Select(it => it.ToObject<ConfigValues>()!).ToList();
    }
}
