// Stand-in for the Windows host: the one device file (the path in XSIGHT_DEVICE_FILE, else
// ../device.json from the working folder) that the host stand-ins read in place of the device.
// Also compiled into stubs/XTSocket, so it uses nothing of the service.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs;

/// <summary>
/// Reads the device file once, then again whenever it changes on disk, and raises Changed with
/// the old and the new content. A file that is absent reads as {}; a half-written one keeps the
/// last good content until the next change.
/// </summary>
internal static class DeviceFile
{
    private const string ENV_DEVICE_FILE = "XSIGHT_DEVICE_FILE";
    private const int RELOAD_DELAY = 200;
    private static readonly object LOCK_OBJECT = new object();
    private static JObject? root;
    private static FileSystemWatcher? watcher;
    private static Timer? reloadTimer;
    private static event Action<JObject, JObject>? changed;

    public static string FilePath
    {
        get
        {
            var path = Environment.GetEnvironmentVariable(ENV_DEVICE_FILE);
            return Path.GetFullPath(string.IsNullOrWhiteSpace(path)
                ? Path.Combine(Directory.GetCurrentDirectory(), "..", "device.json")
                : path);
        }
    }

    public static JObject Root
    {
        get
        {
            lock (LOCK_OBJECT)
            {
                if (root == null)
                {
                    root = Read() ?? new JObject();
                    Watch();
                }
                return root;
            }
        }
    }

    /// <summary>
    /// Raised on a thread-pool thread after the file's content really changed.
    /// </summary>
    public static event Action<JObject, JObject> Changed
    {
        add
        {
            _ = Root;
            lock (LOCK_OBJECT) changed += value;
        }
        remove
        {
            lock (LOCK_OBJECT) changed -= value;
        }
    }

    /// <summary>
    /// The top-level member of the device file, or null when it has none.
    /// </summary>
    public static JToken? Section(string name) => Root[name];

    public static bool SectionChanged(JObject before, JObject after, string name) =>
        !JToken.DeepEquals(before[name], after[name]);

    private static JObject? Read()
    {
        try
        {
            return JObject.Parse(File.ReadAllText(FilePath));
        }
        catch (FileNotFoundException)
        {
            return new JObject();
        }
        catch (DirectoryNotFoundException)
        {
            return new JObject();
        }
        catch (IOException)
        {
            return null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static void Watch()
    {
        var path = FilePath;
        var folder = Path.GetDirectoryName(path);
        if (folder == null || !Directory.Exists(folder))
        {
            return;
        }
        reloadTimer = new Timer(_ => Reload());
        watcher = new FileSystemWatcher(folder, Path.GetFileName(path))
        {
            NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
        };
        // Editors write in several steps: the reload waits until the events have settled.
        FileSystemEventHandler onEvent = (_, _) => reloadTimer.Change(RELOAD_DELAY, Timeout.Infinite);
        watcher.Changed += onEvent;
        watcher.Created += onEvent;
        watcher.Deleted += onEvent;
        watcher.Renamed += (_, _) => reloadTimer.Change(RELOAD_DELAY, Timeout.Infinite);
        watcher.EnableRaisingEvents = true;
    }

    private static void Reload()
    {
        var after = Read();
        JObject before;
        Action<JObject, JObject>? handlers;
        lock (LOCK_OBJECT)
        {
            if (after == null || root == null || JToken.DeepEquals(root, after))
            {
                return;
            }
            before = root;
            root = after;
            handlers = changed;
        }
        handlers?.Invoke(before, after);
    }
}
