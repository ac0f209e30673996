global using static XSight.Tests.TestSetup;
using System.Runtime.CompilerServices;
using DataStore;
using Newtonsoft.Json.Linq;

namespace XSight.Tests;

/// <summary>
/// What every test shares: the enrolled device id, the repository, the device file the stand-ins
/// read, waiting and the stored settings.
/// </summary>
internal static class TestSetup
{
    public const string DEVICE_ID = "TEST-DEVICE-1";
    public static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);
    public static readonly string REPO_ROOT = FindRepoRoot();
    private static readonly string DEVICE_FILE = Path.Combine(Path.GetTempPath(), $"xsight-test-device-{Environment.ProcessId}.json");

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "XSight.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }

    /// <summary>
    /// The stand-ins read a copy of stubs/device.json, which tests may edit. Its paths relative to
    /// the service's working folder are made absolute.
    /// </summary>
    [ModuleInitializer]
    internal static void UseDeviceFileCopy()
    {
        File.WriteAllText(DEVICE_FILE, File.ReadAllText(Path.Combine(REPO_ROOT, "stubs", "device.json"))
            .Replace("\"Programs/", $"\"{REPO_ROOT}/stubs/device-agent/Programs/"));
        Environment.SetEnvironmentVariable("XSIGHT_DEVICE_FILE", DEVICE_FILE);
    }

    public static JObject Device => JObject.Parse(File.ReadAllText(DEVICE_FILE));

    public static void EditDevice(Action<JObject> edit)
    {
        var device = Device;
        edit(device);
        File.WriteAllText(DEVICE_FILE, device.ToString());
    }

    public static void Wait(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow + TIMEOUT;
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(20);
        }
    }

    public static string? Setting(string key)
    {
        using var db = new XSightDbContext();
        return db.GlobalSettingsRaws.Get(key);
    }
}
