using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.NetworkInformation;
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Constants;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using IPC;
using IPC.NamedPipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightService.Collectors;
using XSightService.Controllers;
using XSightService.Messengers.Messages;
using XSightService.Utils;

namespace XSight.Tests;

/// <summary>
/// The service as the host starts it, against an in-test server, and the two app pipes. pdb.ini is
/// relative to the working folder, whose watcher outlives the service: each test has its own.
/// </summary>
[Collection("Database")]
public class ServiceStartTests : IDisposable
{
    private const string STATUS = "{\"connection\"";
    private readonly BlockingCollection<string> replies = new();
    private readonly string previousFolder = Directory.GetCurrentDirectory();
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public ServiceStartTests() => Directory.SetCurrentDirectory(folder);

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previousFolder);
        Directory.Delete(folder, true);
    }

    private async Task<PipeClient> ConnectApp(string pipeName)
    {
        var app = new PipeClient(pipeName);
        app.MessageReceived += (_, e) => replies.Add(e.message);
        await app.StartOrConnect().WaitAsync(TIMEOUT);
        return app;
    }

    private string Next() => replies.Take(new CancellationTokenSource(TIMEOUT).Token);

    /// <summary>
    /// The first message after the command that starts as its reply does; status pushes may come
    /// between.
    /// </summary>
    private string Ask(PipeClient app, string command, string start)
    {
        while (replies.TryTake(out _)) { }
        app.Send(command);
        string reply;
        while (!(reply = Next()).StartsWith(start)) { }
        return reply;
    }

    [Fact]
    public async Task ServiceStartsSyncsAnswersTheAppPipeAndFollowsPowerAndPdbIni()
    {
        DatabaseUtils.MigrateXSightDatabase();
        Log.Init(Constant.PATH_LOG_SERVICE);
        // Only what this run logs counts: earlier runs' logs share the folder.
        var logged = Directory.GetFiles(Directory.CreateDirectory(Constant.PATH_LOG).FullName).ToDictionary(path => path, path => new FileInfo(path).Length);
        using var server = new XasServer();
        server.configReplies.Enqueue(XasServer.SampleConfig());
        server.Enrol();
        var controller = new XSightController();
        using var service = new XSightService.XSightService(controller);
        server.HoldingSyncs(() => service.StartAsync(CancellationToken.None).Wait());
        using var app = await ConnectApp(IpcStrings.XSIGHT_UI_APP_PIPE);

        Assert.StartsWith(STATUS, Next());
        Assert.Equal(DEVICE_ID, server.Take<DeviceConnectMsg>()!.deviceId);
        Assert.NotNull(server.Take<DeviceMuxMsg>());
        // The agent has applied the sync's reply once it answers what came after it.
        server.UntilSync();
        Wait(() => controller.runningCollectors.Count > 0);
        Assert.True(File.Exists(Constant.DATABASE_PATH));
        Assert.Contains(Directory.GetFiles(Constant.PATH_LOG), path =>
        {
            using var log = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) { Position = logged.GetValueOrDefault(path) };
            return new StreamReader(log).ReadToEnd().Contains("agent authentication success");
        });

        var status = JsonConvert.DeserializeObject<AgentStatusMsg>(Ask(app, IpcStrings.AGENT_STATUS_REQUEST_MSG, STATUS))!;
        Assert.Equal((DEVICE_ID, "Sample profile", server.Address, Environment.OSVersion.Version.ToString()),
            (status.deviceId, status.xsightProfileName, status.xsightConnectedServer, status.osVersion));
        Assert.NotEmpty(status.activeCollectors);
        Assert.Equal("{\"sessionsDetails\":[]}", Ask(app, IpcStrings.LIVE_VIEW_MSG, "{\"sessionsDetails\""));
        Assert.NotNull(Ask(app, IpcStrings.XTSOCKET_MSG, "{\"batteryDetails\":["));

        // A level is stored for the app; the command without one or with a name that isn't a level
        // is ignored and the pipe stays up.
        app.Send(IpcStrings.SET_LOG_LEVEL);
        app.Send(IpcStrings.SET_LOG_LEVEL + " Bogus");
        app.Send(IpcStrings.SET_LOG_LEVEL + " Warning");
        Wait(() => Setting(GlobalSettingsKeys.LOG_LEVEL) == "Warning");
        app.Send(IpcStrings.SET_LOG_LEVEL + " Debug");
        Wait(() => Setting(GlobalSettingsKeys.LOG_LEVEL) == "Debug");

        app.Send(IpcStrings.COOK_AND_SEND_MSG);
        Wait(() => DbUtil.GetCookStatus() != "");
        // Check-in asks only while a network is up.
        app.Send(IpcStrings.CHECKIN_MSG);
        Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), server.Take<DeviceMuxMsg>(1000) != null);

        // Losing the link pushes the status; "connect" reconnects at once.
        while (replies.TryTake(out _)) { }
        server.link!.Close();
        Assert.StartsWith(STATUS, Next());
        Wait(() => !controller.messenger!.IsConnected());
        app.Send(IpcStrings.CONNECT_MSG);
        Assert.NotNull(server.Take<DeviceConnectMsg>());

        // Sleep records the device inactive; resuming makes a fresh link.
        SetPower("asleep");
        try
        {
            Wait(() =>
            {
                using var db = new XSightDbContext();
                return db.ForegroundApplicationRaws.Any(it => it.appId == "inactive");
            });
        }
        finally
        {
            SetPower("awake");
        }
        Assert.NotNull(server.Take<DeviceConnectMsg>());

        // A changed pdb.ini restarts the controller with its values; without one it stops.
        server.WritePdb("token-2");
        Assert.Equal("token-2", (string?)XasServer.Json(server.Take<DeviceConnectMsg>())["token"]);
        File.Delete(Constant.PATH_PDB_FILE);
        Wait(() => !controller.messenger!.IsConnected() && controller.GetAgentStatusMsg().deviceId == "");
    }

    private static void SetPower(string state) => EditDevice(it => it["power"] = new JObject { ["state"] = state });

    [Fact]
    public async Task NotifyIconPipeStartsFeedsAndStopsForegroundCollection()
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        var collector = new ForegroundAppCollector();
        collector.Start();
        using var app = await ConnectApp(IpcStrings.XSIGHT_NOTIFY_ICON_APP_PIPE);
        Assert.Equal(IpcStrings.FOREGROUND_COLLECTION_START, Next());

        app.Send(JsonConvert.SerializeObject(new ProcessIdRaw { processId = Environment.ProcessId, time = 1000 }));
        Wait(() =>
        {
            collector.Collect(new TimePeriod(0, 2000));
            using var db = new XSightDbContext();
            return db.ForegroundApplicationRaws.Any(it => it.time == 1000 && it.appId == Process.GetCurrentProcess().MainModule!.FileName.ToLower());
        });
        collector.Stop();
        Assert.Equal(IpcStrings.FOREGROUND_COLLECTION_STOP, Next());
    }
}
