/*
 * Contract for applying a ConfigDiff to an XSightDbContext or removing it; uninstalling also needs
 * the stored ConfigRaw, and Commit takes no arguments.
 */
using DataStore;
#pragma warning disable CS1591

namespace XSightService.Configuration.Interfaces;

public interface IConfigManager {
    void Install(XSightDbContext db, global::XSightService.Configuration.Models.ConfigDiff configDiff);
    void Uninstall(XSightDbContext db, global::XSightService.Configuration.Models.ConfigDiff configDiff, DataStore.GlobalSettingsRaws.ConfigRaw raw);
    void Commit();
}
