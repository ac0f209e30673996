using DataStore;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Newtonsoft.Json;
using XSightService.Configuration.Models;
using XSightService.Messengers.Messages;

namespace XSightService.Configuration;

/// <summary>
/// Config sync with the server: the request lists the config ids held, and the reply's diffs are
/// installed or removed through the manager of each config type.
/// </summary>
public class XSightConfigManager
{
    private const string TAG = nameof(XSightConfigManager);
    private static readonly object LOCK_OBJ = new();
    private static XSightConfigManager? xsightConfigManager;

    private XSightConfigManager() { }

    public static XSightConfigManager instance
    {
        get
        {
            lock (LOCK_OBJ)
            {
                xsightConfigManager ??= new XSightConfigManager();
                return xsightConfigManager;
            }
        }
    }

    public static HashSet<string> GetConfigTypes()
    {
        using var db = new XSightDbContext();
        return db.ConfigRaws.GetConfigTypes();
    }

    public static BaseXSightMsg GetConfigSyncRequest()
    {
        List<string> configIds;
        using (var db = new XSightDbContext())
        {
            configIds = db.ConfigRaws.GetConfigIds();
        }
        var configSyncMsg = new ConfigSyncMsg(McUtils.GetDeviceId(), configIds);
        Log.D(TAG, $"config sync request, held: {string.Join(",", configIds)}");
        return new DeviceMuxMsg { messageType = DeviceMuxMsg.CONFIG_MSG_TYPE, payload = JsonConvert.SerializeObject(configSyncMsg) };
    }

    /// <summary>
    /// Diffs of types without a manager, and removals of ids not held, are skipped. Managers commit
    /// only after the rows are saved, and only the types that changed are returned.
    /// </summary>
    public HashSet<string> HandleDiffs(List<ConfigDiff> diffs)
    {
        var changedTypes = new HashSet<string>();
        lock (LOCK_OBJ)
        {
            using (var db = new XSightDbContext())
            {
                foreach (var diff in diffs)
                {
                    if (string.IsNullOrEmpty(diff.configId)) continue;
                    var raw = db.ConfigRaws.FirstOrDefault(it => it.ConfigId == diff.configId);
                    // A removal may come without its type; the stored row still has it.
                    var type = diff.type ?? raw?.Type;
                    var manager = type == null ? null : ConfigManagerFactory.GetInstance(type);
                    if (manager == null)
                    {
                        Log.W(TAG, $"no manager for config {diff.configId} of type {type}");
                        continue;
                    }

                    switch (diff.operation)
                    {
                        case ConfigDiff.OP_ADD:
                            Log.D(TAG, $"install {type} {diff.configId}");
                            manager.Install(db, diff);
                            break;
                        case ConfigDiff.OP_REMOVE when raw != null:
                            Log.D(TAG, $"uninstall {type} {diff.configId}");
                            manager.Uninstall(db, diff, raw);
                            break;
                        default:
                            continue;
                    }
                    // Saved per diff so a later diff of the same batch finds this one's row.
                    db.SaveChanges();
                    changedTypes.Add(type!);
                }
            }

            foreach (var type in changedTypes)
            {
                ConfigManagerFactory.GetInstance(type)!.Commit();
            }
        }
        return changedTypes;
    }
}
