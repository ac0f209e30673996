// Stand-in for the Windows host API (the registry, Microsoft.Win32.Registry*): keys read from the
// "registry" member of the device file, which maps each full key path ("HKEY_LOCAL_MACHINE\...")
// to its values ("" is the default value). A key exists when it or a key under it is listed.
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Microsoft.Win32;

public enum RegistryHive
{
    LocalMachine = unchecked((int)0x80000002),
    Users = unchecked((int)0x80000003)
}

public enum RegistryView
{
    Registry64 = 0x100
}

/// <summary>
/// Keys read the device file at every call, so they follow its changes as live keys do. Numbers
/// read back as int (REG_DWORD) or long (REG_QWORD), string arrays as string[] (REG_MULTI_SZ). A
/// disposed key throws, as a closed one does.
/// </summary>
public sealed class RegistryKey : IDisposable
{
    private const string SECTION = "registry";
    private const char SEPARATOR = '\\';
    private bool closed;

    private RegistryKey(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => hKey switch
    {
        RegistryHive.LocalMachine => new RegistryKey("HKEY_LOCAL_MACHINE"),
        RegistryHive.Users => new RegistryKey("HKEY_USERS"),
        _ => throw new ArgumentException("Registry HKEY was out of the legal range.", nameof(hKey))
    };

    public RegistryKey? OpenSubKey(string name)
    {
        CheckOpen();
        var path = Name + SEPARATOR + name.Trim(SEPARATOR);
        var prefix = path + SEPARATOR;
        return GetKeyPaths().Any(it => it.Equals(path, StringComparison.OrdinalIgnoreCase)
                                       || it.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            ? new RegistryKey(path)
            : null;
    }

    public string[] GetSubKeyNames()
    {
        CheckOpen();
        var prefix = Name + SEPARATOR;
        return GetKeyPaths()
            .Where(it => it.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .Select(it => it.Substring(prefix.Length).Split(SEPARATOR)[0])
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public string[] GetValueNames()
    {
        CheckOpen();
        return GetValues()?.Properties().Select(it => it.Name).ToArray() ?? Array.Empty<string>();
    }

    public object? GetValue(string? name) => GetValue(name, null);

    [return: NotNullIfNotNull(nameof(defaultValue))]
    public object? GetValue(string? name, object? defaultValue)
    {
        CheckOpen();
        var value = GetValues()?.Properties()
            .FirstOrDefault(it => it.Name.Equals(name ?? "", StringComparison.OrdinalIgnoreCase))?.Value;
        return value?.Type switch
        {
            JTokenType.String => (string?)value,
            JTokenType.Integer => (long)value >= int.MinValue && (long)value <= int.MaxValue ? (int)value : (long)value,
            JTokenType.Array => value.Values<string>().ToArray(),
            _ => defaultValue
        };
    }

    public void Dispose()
    {
        closed = true;
    }

    private void CheckOpen()
    {
        if (closed)
        {
            throw new ObjectDisposedException(Name, "Cannot access a closed registry key.");
        }
    }

    private JObject? GetValues() =>
        GetRegistry()?.Properties().FirstOrDefault(it => it.Name.Equals(Name, StringComparison.OrdinalIgnoreCase))?.Value as JObject;

    private static JObject? GetRegistry() => DeviceFile.Section(SECTION) as JObject;

    private static IEnumerable<string> GetKeyPaths() =>
        GetRegistry()?.Properties().Select(it => it.Name) ?? Enumerable.Empty<string>();
}
