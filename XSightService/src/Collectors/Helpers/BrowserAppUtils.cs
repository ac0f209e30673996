/*
 * Collects installed web browsers from the StartMenuInternet registry keys, in both the native and
 * the WOW6432Node paths, under local machine and under every user hive. Each browser subkey gives
 * one record, but only when its open command is an .exe path. GetApps then keeps the first record
 * for each appId, so a browser listed under several hives or views is reported once.
 */
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DataStore.CollectorRaws;

namespace XSightService.Collectors.Helpers;

internal static class BrowserAppUtils
{
    public static IEnumerable<InstalledAppRaw> GetApps()
    {
        var registryPaths = new List<string>
        {
            @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet",
            @"SOFTWARE\Clients\StartMenuInternet"
        };

        var browsers =
            RegistryUtils.GetKeysForRelativeKeys(registryPaths)
                .SelectMany(CollectInstalledBrowsers);

        return browsers.DistinctBy(it => it.appId);
    }

    private static IEnumerable<InstalledAppRaw> CollectInstalledBrowsers(RegistryKey internetKey)
    {
        // The list is built inside the using block because the query reads from internetKey, which
        // is disposed when the block ends.
        using (internetKey)
            return internetKey.GetSubKeyNames()
                .Select(it => GetBrowserInfo(internetKey, it))
                .OfType<InstalledAppRaw>().ToList();
    }

    private static InstalledAppRaw? GetBrowserInfo(RegistryKey internetKey, string browserKeyName)
    {
        using var browserKey = internetKey.OpenSubKey(browserKeyName);

        using var browserCommand = browserKey?.OpenSubKey(@"shell\open\command");
        // The default value of the command key is read, and surrounding quotes are trimmed, so
        // "C:\b\b.exe" becomes C:\b\b.exe.
        var executablePath = ((string?)browserCommand?.GetValue(null))?.Trim('"');

        return executablePath != null && Path.GetExtension(executablePath) == ".exe"
            ? GetInstalledAppRaw(executablePath, browserKey)
            : null;
    }

    private static InstalledAppRaw GetInstalledAppRaw(string executablePath, RegistryKey? browserKey)
    {
        // The browser key's default value fills all three name-like fields; the version is the
        // file's FileVersion, or "0" when it has none.
        return new InstalledAppRaw(
            (string)browserKey?.GetValue(null),
            executablePath.ToLower(),
            (string)browserKey?.GetValue(null),
            0,
            FileVersionInfo.GetVersionInfo(executablePath).FileVersion ?? "0",
            0,
            1,
            (string)browserKey?.GetValue(null),
            0,
            0,
            0,
            0
        );

    }
}
