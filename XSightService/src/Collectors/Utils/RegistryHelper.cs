using Microsoft.Win32;

namespace XSightService.Collectors.Utils;

/// <summary>
/// Windows Installer keeps product and upgrade codes in the registry in a packed form: the first
/// three groups reversed and each later byte with its two hex digits swapped.
/// </summary>
public static class RegistryHelper
{
    private const string UPGRADE_CODES_KEY = @"SOFTWARE\Classes\Installer\UpgradeCodes";

    /// <summary>
    /// Each UpgradeCodes subkey is a packed upgrade code whose value names are the packed product
    /// codes it covers. Null when no upgrade code lists the product.
    /// </summary>
    public static Guid? GetUpgradeCode(Guid productCode)
    {
        var packedProductCode = PackGuid(productCode);
        using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var upgradeCodes = localMachine.OpenSubKey(UPGRADE_CODES_KEY);
        if (upgradeCodes == null) return null;

        foreach (var packedUpgradeCode in upgradeCodes.GetSubKeyNames())
        {
            using var upgradeCodeKey = upgradeCodes.OpenSubKey(packedUpgradeCode);
            if (upgradeCodeKey == null) continue;
            if (upgradeCodeKey.GetValueNames().Any(it => string.Equals(it, packedProductCode, StringComparison.OrdinalIgnoreCase))
                && Guid.TryParse(PackGuid(packedUpgradeCode), out var upgradeCode))
            {
                return upgradeCode;
            }
        }
        return null;
    }

    private static string PackGuid(Guid guid)
    {
        return PackGuid(guid.ToString("N").ToUpperInvariant());
    }

    /// <summary>
    /// Packing is its own inverse, so the same reordering unpacks a packed code. For example
    /// "12345678-9ABC-DEF0-1A2B-3C4D5E6F7A8B" packs to "87654321CBA90FEDA1B2C3D4E5F6A7B8".
    /// </summary>
    private static string PackGuid(string hex32)
    {
        if (hex32.Length != 32) return hex32;
        var first = new string(hex32[..8].Reverse().ToArray())
                    + new string(hex32[8..12].Reverse().ToArray())
                    + new string(hex32[12..16].Reverse().ToArray());
        var rest = string.Concat(Enumerable.Range(0, 8).Select(i => $"{hex32[16 + i * 2 + 1]}{hex32[16 + i * 2]}"));
        return first + rest;
    }
}
