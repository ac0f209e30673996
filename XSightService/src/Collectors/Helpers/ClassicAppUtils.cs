/*
 * Builds installed-application records from the Windows Uninstall registry keys, in both the
 * native and WOW6432Node paths, under local machine and every user hive. Each uninstall subkey can
 * give several records, one per executable linked to it. Entries without a DisplayName, or named
 * "XSight", are skipped. When a subkey name is a GUID with a known upgrade code, the upgrade code
 * becomes the product id. The executable comes from DisplayIcon when that names an .exe; otherwise
 * every .exe under InstallLocation is used; otherwise the DisplayName itself stands in as the
 * executable id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataStore.CollectorRaws;
using Microsoft.Win32;
using XSightService.Collectors.Utils;
using XSightService.Utils;

namespace XSightService.Collectors.Helpers;

internal static class ClassicAppUtils
{
    public static IEnumerable<InstalledAppRaw> GetApps()
    {
        var registryPaths = new List<string>
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        var uninstallKeys = RegistryUtils.GetKeysForRelativeKeys(registryPaths);

        var win32AppsList = new List<InstalledAppRaw>();

        foreach (var uninstallKey in uninstallKeys)
            using (uninstallKey) win32AppsList.AddRange(GetWin32Apps(uninstallKey));

        return win32AppsList;
    }

    private static IEnumerable<InstalledAppRaw> GetWin32Apps(RegistryKey uninstallKey)
    {
        return uninstallKey.GetSubKeyNames()
            .SelectMany(it =>
            {
                using var sk = uninstallKey.OpenSubKey(it);
                // ToList forces the lazy Select in ReadUninstallEntry to run now, while sk is
                // still open; the using disposes it when the lambda returns.
                return ReadUninstallEntry(sk, it).ToList();
            });
    }

    private static IEnumerable<InstalledAppRaw> ReadUninstallEntry(RegistryKey? sk, string keyName)
    {
        if (sk == null)
            return new List<InstalledAppRaw>();

        string appDisplayName = (string)sk.GetValue("DisplayName");

        if (appDisplayName == null || appDisplayName == "XSight")
            return new List<InstalledAppRaw>();

        // GUID-named subkeys are looked up by RegistryHelper; if it finds no upgrade code, the
        // subkey name is kept as the product id.
        if (Guid.TryParse(keyName, out var guid))
        {
            var upgradeCode = RegistryHelper.GetUpgradeCode(guid);
            if (upgradeCode is not null)
                keyName = upgradeCode.ToString();
        }

        var executablePathQuery = GetAppIdFromRegistryKey(sk);
        return executablePathQuery
            .Select(executableId => GetInstalledAppRaw(
                productId: keyName,
                executableId: executableId,
                appDisplayName: appDisplayName,
                displayVersion: (string)sk.GetValue("DisplayVersion", "0"),
                estimatedSize: Convert.ToInt64(sk.GetValue("EstimatedSize", 0)) * 1024));
    }

    private static IEnumerable<string> GetAppIdFromRegistryKey(RegistryKey key)
    {
        var executablesList = new List<string>();
        var executablePath = GetExePath(key);

        // DisplayIcon like C:\app\a.exe,0 yields C:\app\a.exe, which ends in .exe and is used
        // alone.
        if (executablePath.EndsWith(".exe"))
        {
            executablesList.Add(executablePath);
            return executablesList;
        }

        var location = GetInstallLocation(key);
        // If the folder holds no .exe files, the list stays empty and the entry gives no record.
        if (!string.IsNullOrEmpty(location))
            executablesList.AddRange(FileUtils.GetMatchingFiles(location, "*.exe"));
        else
            executablesList.Add(Convert.ToString(key.GetValue("DisplayName")));

        return executablesList;
    }

    private static string GetExePath(RegistryKey key)
    {
        return ((string)key.GetValue("DisplayIcon"))?.Split(",").First() ?? "";
    }

    private static string GetInstallLocation(RegistryKey key)
    {
        return ((string)key.GetValue("InstallLocation"))?.Trim('"');
    }

    private static InstalledAppRaw GetInstalledAppRaw(string productId,
        string executableId,
        string appDisplayName,
        string displayVersion,
        long estimatedSize)
    {
        return new InstalledAppRaw(
            productId,
            executableId.ToLower(),
            appDisplayName,
            0,
            displayVersion,
            0,
            0,
            appDisplayName,
            estimatedSize,
            0,
            0,
            0
        );
    }
}
