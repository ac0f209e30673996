/*
 * Looks up config entries by name, treating disabled entries as absent, and can convert the string
 * value to a value type.
 */
using XSightService.Configuration.Models;

namespace XSightService.Configuration.Utils;

public static class ConfigUtil
{
    public static string? FindConfig(string key, List<ConfigValues> values)
    {
        var config = values.Find(it => it.name == key);
        // Only an explicit false disables an entry, and only the first entry with a matching name
        // is considered.
        if (config is { isEnabled: false })
        {
            return null;
        }
        return config?.value ;
    }

    public static T? FindConfig<T> (string key, List<ConfigValues> values) where T : unmanaged 
    {
        var config = FindConfig(key, values);
        return config != null ? (T?)Convert.ChangeType(config, typeof(T)) : null;
    }
}
