/*
 * Opens one relative registry path under HKEY_LOCAL_MACHINE and under each subkey of HKEY_USERS,
 * in the 64-bit view, and returns only the keys that exist. The caller owns every returned key and
 * must dispose it. Both helpers are lazy iterators, so their base keys stay open until enumeration
 * ends, and local-machine keys come before all per-user keys.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace XSightService.Collectors.Helpers;

internal static class RegistryUtils
{
    public static IEnumerable<RegistryKey> GetKeysForRelativeKeys(List<string> keys)
    {
        return GetKeysForLocalMachine(keys)
            .Concat(GetKeysForAllUsers(keys))
            .OfType<RegistryKey>();
    }

    private static IEnumerable<RegistryKey?>
        GetKeysForLocalMachine(List<string> keys)
    {
        using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        foreach (var key in keys)
            yield return localMachine.OpenSubKey(key);
    }

    private static IEnumerable<RegistryKey?> GetKeysForAllUsers(List<string> keys)
    {
        using var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
        var subKeyNames = users.GetSubKeyNames();

        foreach (var userKeyPath in subKeyNames)
        {
            // Disposing userKey when the loop moves on happens only after the caller has taken the
            // subkey yielded from it.
            using var userKey = users.OpenSubKey(userKeyPath);

            foreach (var key in keys)
                // Check if any of the user keys contains the corresponding keys we want read
                yield return userKey?.OpenSubKey(key);
        }
    }

    public static RegistryKey? GetRegistryKey(string key)
    {
        // Returns null when the path is absent under local machine.
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
            .OpenSubKey(key);
    }
}
