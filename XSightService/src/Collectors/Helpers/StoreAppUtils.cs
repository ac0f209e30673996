using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using DataStore.CollectorRaws;
using DataStore.Utils;

namespace XSightService.Collectors.Helpers;

internal static class StoreAppUtils {
    const string TAG = "StoreAppUtils";
    public static IEnumerable<InstalledAppRaw> GetApps() {
        // Blank family names are skipped and only the first package per family name is kept, since
        // the lower-cased family name becomes the app id. Packages that fail to read come back
        // null and OfType drops them.
        return new PackageManager()
            .FindPackages()
            .Where(it => !string.IsNullOrWhiteSpace(it.Id.FamilyName))
            .DistinctBy(p => p.Id.FamilyName)
            .Select(GetAppInfo)
            .OfType<InstalledAppRaw>();
    }

    /// <summary>
    /// Only COMException is logged and swallowed, so one unreadable package does not end the
    /// listing.
    /// </summary>
    static InstalledAppRaw? GetAppInfo(Package package) {
        try {
            return GetInstalledAppRaw(package);
        } catch (COMException e) {
            Log.E(TAG, $"{e}");
        }
        return null;
    }

    static InstalledAppRaw GetInstalledAppRaw(Package package) =>
        new(
            package.Id.FamilyName.ToLower(),
            package.Id.FamilyName.ToLower(),
            GetDisplayName(package) ?? package.Id.Name,
            1,
            GetVersionString(package.Id.Version),
            package.SignatureKind == PackageSignatureKind.System ? 1 : 0,
            0,
            GetDescription(package) ?? package.Id.FullName,
            0,
            0,
            0,
            0
        );

    static string? GetDisplayName(Package package) {
        try {
            // An empty display name counts as absent, so the caller falls back to Id.Name.
            return package.DisplayName != string.Empty ? package.DisplayName : null;
        } catch (COMException) {
            //as mentioned in the documentation, it's perfectly ok to fail here with E_NOT_SET, as the manifest might not have this value specified
            return null;
        }
    }

    static string? GetDescription(Package package) {
        try {
            return package.Description;
        } catch (COMException) {
            //as mentioned in the documentation, it's perfectly ok to fail here with E_NOT_SET, as the manifest might not have this value specified
            return null;
        }
    }

    static string GetVersionString(PackageVersion version) =>
        $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
}
