/*
 * Drives the agent's XSightController against an in-test XSight server and checks the connect
 * handshake, config sync, refused authentication with retry, server failover with reconnect
 * backoff, and the device info sent after a cooked-data acknowledgement. XasServer listens on a
 * loopback port the system picks, answers the agent on each link's receive handler, and queues
 * every message but heartbeats together with its raw bytes, which tests pull in arrival order
 * through Take, TakeUpload and UntilSync. StartAgent or Enrol wipes the database and writes
 * pdb.ini pointing at that server, so the server must exist first and must be disposed to put
 * pdb.ini back. Scheduled and Private read the scheduler's and messenger's private state by
 * reflection so tests can check the agent's timers and fire them directly.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DataStore;
using DataStore.Constants;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Dratavo.Comm.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightService.Configuration;
using XSightService.Configuration.Models;
using XSightService.Controllers;
using XSightService.Managers;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Scheduler;
using XSightService.Utils;

namespace XSight.Tests;

/// <summary>
/// An in-test XSight server on the comm library. It answers the device connect with authReply (not
/// at all when null), each config sync with the next of configReplies (no diffs once they run out),
/// device info with an ack and each cooked upload with cookReply, and keeps every message it gets.
/// Enrol points pdb.ini at it, on an empty database; Dispose puts the previous pdb.ini back.
/// </summary>
internal sealed class XasServer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, so two servers can run at once, as the failover
    /// test needs.
    /// </summary>
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    /// <summary>
    /// Filled by the receive handlers and emptied by Take, TakeUpload and UntilSync; heartbeats
    /// never reach it.
    /// </summary>
    private readonly BlockingCollection<(Message message, byte[] frame)> received = new();
    private readonly ConcurrentQueue<DataLink> links = new();
    /// <summary>
    /// Starts set so config syncs are answered at once; HoldingSyncs resets it only while the
    /// agent's Start runs.
    /// </summary>
    private readonly ManualResetEventSlim answeringSyncs = new(true);
    /// <summary>
    /// Read when the server is built, before Enrol or WritePdb overwrite the file. In the failover
    /// test both servers are built before StartAgent, so both keep the same original and either
    /// Dispose restores it.
    /// </summary>
    private readonly string? pdbBefore = File.Exists(Constant.PATH_PDB_FILE) ? File.ReadAllText(Constant.PATH_PDB_FILE) : null;
    public readonly ConcurrentQueue<string> configReplies = new();
    /// <summary>
    /// Set to null to leave the device connect unanswered; the connect is still recorded.
    /// </summary>
    public string? authReply = "{\"status\":1,\"error\":0,\"devInfoInserted\":true}";
    public int cookReply = 2;
    /// <summary>
    /// The most recently accepted connection, which UntilSync and the tests push notifies through.
    /// </summary>
    public DataLink? link;

    public XasServer()
    {
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // Throws SocketException once Stop stops the listener, which ends this thread.
                    var client = listener.AcceptTcpClient();
                    var stream = new Recorder(client.Client);
                    var accepted = new DataLink();
                    // TakeFrame runs while the handler's arguments are evaluated, so each recorded
                    // message gets the bytes read since the previous message was handled.
                    accepted.Received += (_, message) => OnReceived(accepted, message, stream.TakeFrame());
                    link = accepted;
                    // Every accepted link is kept so Stop can close all of them, not only the
                    // latest.
                    links.Enqueue(accepted);
                    accepted.Open(client, stream);
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// LocalEndpoint holds the port the system chose only after Start has run, which the
    /// constructor does.
    /// </summary>
    public string Address => "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

    private void OnReceived(DataLink from, Message message, byte[] frame)
    {
        switch (message)
        {
            // Heartbeats are answered and return early, so they never enter received and never get
            // in a Take's way.
            case CommPulseMsg:
                from.Send(new CommPulseMsg());
                return;
            // With authReply null this guard fails and no case matches, so the connect is only
            // recorded.
            case DeviceConnectMsg connect when authReply != null:
                from.Send(new DeviceConnectMsg { id = connect.id, deviceId = connect.deviceId, jsonString = authReply });
                break;
            case DeviceMuxMsg { messageType: DeviceMuxMsg.CONFIG_MSG_TYPE }:
                // Holds this link's receive handling while HoldingSyncs keeps the event reset;
                // once TIMEOUT passes the reply goes out anyway, since Wait's result is ignored.
                answeringSyncs.Wait(TIMEOUT);
                // Each sync takes the next queued reply in order; with the queue empty it answers
                // with an empty cDiff, which changes nothing.
                from.Send(Config(configReplies.TryDequeue(out var reply) ? reply : "{\"cDiff\":[]}"));
                break;
            case DeviceInfoMsg info:
                from.Send(new DeviceInfoMsg { id = info.id });
                break;
            case CookedDataMsg cook:
                from.Send(new CookReply { id = cook.id, status = cookReply });
                break;
        }
        // A message is recorded only after its answer was sent, so a test that takes it knows the
        // reply is already out.
        received.Add((message, frame));
    }

    /// <summary>
    /// The answer to a cooked upload, as the agent reads it: the status and two config strings.
    /// </summary>
    private sealed class CookReply() : BaseXSightMsg(MessageType.COOK_DATA)
    {
        public int status;

        /// <summary>
        /// After the base payload come the int status and the two config strings, both left empty.
        /// </summary>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            base.SerializePayload(writer);
            writer.Write(status);
            writer.Write("");
            writer.Write("");
        }
    }

    /// <summary>
    /// A connection's stream that keeps the bytes read since the last frame was taken: the upload
    /// a cooked message is read from, since the agent's class reads only the answer's layout.
    /// </summary>
    private sealed class Recorder(Socket socket) : NetworkStream(socket, true)
    {
        private readonly MemoryStream read = new();

        public byte[] TakeFrame()
        {
            var frame = read.ToArray();
            // ToArray has already copied the bytes, so truncating to 0 starts the next frame
            // empty.
            read.SetLength(0);
            return frame;
        }

        public override int Read(Span<byte> buffer)
        {
            var length = base.Read(buffer);
            // Copies only the bytes this read returned, buffer[0..length], not the whole buffer.
            read.Write(buffer[..length]);
            return length;
        }
    }

    /// <summary>
    /// No id is set on the message.
    /// </summary>
    public static DeviceMuxMsg Config(string json) => new() { messageType = DeviceMuxMsg.CONFIG_MSG_TYPE, payload = json };

    /// <summary>
    /// The next message of type T (others before it are dropped), or null when none comes in time.
    /// </summary>
    public T? Take<T>(int millis = 10000) where T : Message => (T?)Next<T>(millis)?.message;

    /// <summary>
    /// The next cooked upload, read as the server reads it.
    /// </summary>
    public CookedUpload? TakeUpload() => Next<CookedDataMsg>(10000) is { } next ? new CookedUpload(next.frame) : null;

    /// <summary>
    /// Each TryTake waits up to millis on its own, so a stream of other messages can stretch the
    /// total wait; every non-matching message taken here is dropped.
    /// </summary>
    private (Message message, byte[] frame)? Next<T>(int millis)
    {
        while (received.TryTake(out var next, millis))
        {
            if (next.message is T) return next;
        }
        return null;
    }

    /// <summary>
    /// Sends a config notify and returns every message kept before the agent's sync request: the
    /// agent answers after whatever it was sending.
    /// </summary>
    public List<Message> UntilSync()
    {
        var before = new List<Message>();
        while (received.TryTake(out var early)) before.Add(early.message);
        // Goes out on the latest link only.
        link!.Send(Config("{\"isNotify\":true}"));
        // Stops at the first config mux, which is consumed and not returned; ten seconds with
        // nothing arriving throws TimeoutException.
        for (var next = Take<Message>(); next is not DeviceMuxMsg { messageType: DeviceMuxMsg.CONFIG_MSG_TYPE }; next = Take<Message>())
            before.Add(next ?? throw new TimeoutException());
        return before;
    }

    public void Enrol()
    {
        DatabaseUtils.MigrateXSightDatabase();
        // Migration runs first so every table exists before it is emptied.
        DatabaseUtils.WipeAllTables();
        WritePdb("token-1");
    }

    public void WritePdb(string token)
    {
        // GetFullPath matters for a bare file name, whose GetDirectoryName is empty and would make
        // CreateDirectory throw.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Constant.PATH_PDB_FILE))!);
        File.WriteAllText(Constant.PATH_PDB_FILE, $"[Device]\nDeviceID={DEVICE_ID}\n[XSight]\nToken={token}\nserveraddresses={Address}\n");
    }

    public XSightController StartAgent(Action? prepare = null)
    {
        Enrol();
        // prepare runs after the wipe and before the controller exists, so settings it stores are
        // what Start sees.
        prepare?.Invoke();
        var controller = new XSightController();
        HoldingSyncs(controller.Start);
        return controller;
    }

    /// <summary>
    /// Runs start with config syncs unanswered till it returns: a config applied while the
    /// controller's Start applies the stored ones races it.
    /// </summary>
    public void HoldingSyncs(Action start)
    {
        answeringSyncs.Reset();
        try
        {
            start();
        }
        finally
        {
            // Set in finally so syncs are answered again even when start throws.
            answeringSyncs.Set();
        }
    }

    /// <summary>
    /// The sample config the server stand-in ships, as one sync reply that adds every config.
    /// </summary>
    public static string SampleConfig()
    {
        var sample = JObject.Parse(File.ReadAllText(Path.Combine(REPO_ROOT, "stubs", "XSightServer", "sample-config.json")));
        // Every sample config becomes an add diff carrying its cId, type and obj.
        var diffs = sample["configs"]!.Select(it => new JObject { ["cId"] = it["cId"], ["type"] = it["type"], ["op"] = "add", ["obj"] = it["obj"] });
        return new JObject { ["cDiff"] = new JArray(diffs) }.ToString();
    }

    public static JObject Json(DeviceConnectMsg? connect) => JObject.Parse(connect!.jsonString);

    /// <summary>
    /// The task scheduled for that method, or null.
    /// </summary>
    public static TimerTask? Scheduled(string name)
    {
        // runningTasks is a private instance field of the scheduler singleton, read by reflection;
        // its keys are the scheduled TimerTasks.
        var tasks = (IDictionary)typeof(TimeScheduler).GetField("runningTasks", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(TimeScheduler.instance)!;
        // The keys are copied to a list before searching.
        return tasks.Keys.Cast<TimerTask>().ToList().FirstOrDefault(it => it.GetName() == name);
    }

    public void Stop()
    {
        // Stopping the listener ends the accept thread; closing every link makes the server look
        // lost to the agent.
        listener.Stop();
        foreach (var accepted in links) accepted.Close();
    }

    public void Dispose()
    {
        Stop();
        // Deletes pdb.ini when none existed before the server was built.
        if (pdbBefore == null) File.Delete(Constant.PATH_PDB_FILE);
        else File.WriteAllText(Constant.PATH_PDB_FILE, pdbBefore);
    }
}

/// <summary>
/// xUnit runs tests of one collection one at a time, which these need since all share the database
/// and pdb.ini.
/// </summary>
[Collection("Database")]
public class ConnectionTests
{
    [Fact]
    public void HandshakeThenSyncAppliesEveryConfigTypeAndRemovesOne()
    {
        using var server = new XasServer();
        var controller = server.StartAgent();
        try
        {
            var connect = server.Take<DeviceConnectMsg>();
            var json = XasServer.Json(connect);
            // hasDevInfo is expected true on the wiped database, whereas the
            // refused-authentication test stores the current device info before Start and expects
            // false.
            Assert.Equal((DEVICE_ID, "token-1", DEVICE_ID, true),
                (connect!.deviceId, (string?)json["token"], (string?)json["deviceInfo"]!["deviceId"], (bool)json["hasDevInfo"]!));
            // Nothing held: the sync lists no ids and brings nothing, so the hourly check-in stays.
            Assert.Empty(JsonConvert.DeserializeObject<ConfigSyncMsg>(server.Take<DeviceMuxMsg>()!.payload)!.ConfigIds);
            Assert.True(controller.messenger!.IsAuthenticated());
            Assert.Equal(CommUtils.GetDeviceInfo().ToString(), Setting("lastDeviceInfoObj"));
            Assert.NotNull(XasServer.Scheduled("CheckIn"));

            // The queued sample reply answers the sync this notify makes the agent send; the Take
            // removes that sync request.
            server.configReplies.Enqueue(XasServer.SampleConfig());
            server.link!.Send(XasServer.Config("{\"isNotify\":true}"));
            Assert.NotNull(server.Take<DeviceMuxMsg>());
            Wait(() => controller.defaultRunningMonitors.Count > 0);
            Assert.Null(XasServer.Scheduled("CheckIn"));
            Assert.True(controller.isOiRunning);
            Assert.NotEmpty(controller.runningCollectors);
            // Expected from the sample config: a 120000 ms collector period, a 240000 ms cooker
            // period and a 60000 ms random cook offset.
            Assert.Equal((120000L, 240000L, 60000L), (controller.collectorPeriod, controller.cookerPeriod, controller.randomCookLatestOffset));
            Assert.Equal("127.0.0.1:5493", DbUtil.GetServerAddress());
            using (var db = new XSightDbContext()) Assert.Equal(2, db.AppExceptionRaws.Count());

            // The rm diff names only a cId; removing that config stops every default monitor and
            // leaves the four config types asserted below.
            server.configReplies.Enqueue("{\"cDiff\":[{\"cId\":\"lvCfg-sample-1\",\"op\":\"rm\"}]}");
            server.link.Send(XasServer.Config("{\"isNotify\":true}"));
            Wait(() => controller.defaultRunningMonitors.Count == 0);
            Assert.Equal(new[] { "cookCfg", "prof", "sysBILst", "xasCfg" }, XSightConfigManager.GetConfigTypes().Order());
        }
        finally
        {
            controller.Stop();
        }
    }

    [Fact]
    public void RefusedAuthenticationRetriesAndARecentSyncIsNotAskedAgain()
    {
        // error 401 refuses every connect until authReply is changed.
        using var server = new XasServer { authReply = "{\"status\":1,\"error\":401}" };
        var controller = server.StartAgent(() =>
        {
            // A sync time of now and the current device info are stored before Start, so the
            // connect reports hasDevInfo false and no sync is asked for.
            CommUtils.SetConfigSyncMsgReceivedTime(Util.GetCurrentTimeMillis);
            CommUtils.SetLastDeviceInfo(CommUtils.GetDeviceInfo());
        });
        try
        {
            Assert.False((bool)XasServer.Json(server.Take<DeviceConnectMsg>())["hasDevInfo"]!);
            Wait(() => XasServer.Scheduled("SendDeviceConnectMsg") != null);
            Assert.False(controller.messenger!.IsAuthenticated());

            // The device info changed since it was stored; the retry is accepted.
            using (var db = new XSightDbContext()) db.GlobalSettingsRaws.Put("lastDeviceInfoObj", "{}");
            server.authReply = "{\"status\":1,\"error\":0,\"devInfoInserted\":true}";
            // Running the scheduled retry directly avoids waiting for its timer.
            XasServer.Scheduled("SendDeviceConnectMsg")!.Execute();
            Assert.True((bool)XasServer.Json(server.Take<DeviceConnectMsg>())["hasDevInfo"]!);
            Wait(() => controller.messenger.IsAuthenticated());
            Assert.Equal(CommUtils.GetDeviceInfo().ToString(), Setting("lastDeviceInfoObj"));
            // No sync comes within one second, because the stored sync time is recent.
            Assert.Null(server.Take<DeviceMuxMsg>(1000));
        }
        finally
        {
            controller.Stop();
        }
    }

    [Fact]
    public void LostServerIsRetriedWithBackoffAndTheXasCfgServerTakesOver()
    {
        using var first = new XasServer();
        using var second = new XasServer();
        // first's only queued reply adds an xasCfg naming second's address, and it answers the
        // agent's first sync.
        first.configReplies.Enqueue(new JObject
        {
            ["cDiff"] = new JArray(new JObject
            {
                ["cId"] = "xasCfg-2", ["type"] = "xasCfg", ["op"] = "add",
                ["obj"] = new JArray(new JObject { ["name"] = "serverAddress", ["value"] = second.Address })
            })
        }.ToString());
        var controller = first.StartAgent();
        // The messenger's private baseMessenger holds the reconnect state read below.
        var comm = Private<object>(controller.messenger!, "baseMessenger");
        try
        {
            Wait(() => DbUtil.GetServerAddress() == second.Address);
            first.Stop();
            Wait(() => XasServer.Scheduled("ReconnectComm") != null);
            // The reconnect goes to the address stored from the xasCfg, which is second.
            XasServer.Scheduled("ReconnectComm")!.Execute();
            Assert.NotNull(second.Take<DeviceConnectMsg>());
            Wait(() => controller.GetAgentStatusMsg().xsightConnectedServer == second.Address);

            // 30 s after the link is lost and after each of the next two failures, then 60 s.
            second.Stop();
            Wait(() => Private<int>(comm, "disconnectCount") == 1);
            Assert.Equal(30000L, Private<long>(comm, "GetReconnectDelayTime"));
            // Each Execute fails against the stopped second server; tracing the loop, failures 2
            // and 3 keep 30000 ms and failure 4 gives 60000 ms.
            for (var failures = 2; failures <= 4; failures++)
            {
                XasServer.Scheduled("ReconnectComm")!.Execute();
                Assert.Equal(failures <= 3 ? 30000L : 60000L, Private<long>(comm, "GetReconnectDelayTime"));
            }
        }
        finally
        {
            controller.Stop();
        }
    }

    private static T Private<T>(object target, string name)
    {
        const BindingFlags FLAGS = BindingFlags.NonPublic | BindingFlags.Instance;
        // GetField with these flags searches only the runtime type, so private fields of a base
        // class are not found; a missing field falls back to invoking a parameterless private
        // method of that name, as for GetReconnectDelayTime.
        var field = target.GetType().GetField(name, FLAGS);
        return (T)(field != null ? field.GetValue(target) : target.GetType().GetMethod(name, FLAGS)!.Invoke(target, null))!;
    }

    [Fact]
    public void ACookAckSendsDeviceInfoOnlyWhenTheCarrierChanged()
    {
        using var server = new XasServer();
        var controller = server.StartAgent();
        try
        {
            Wait(() => controller.messenger!.IsAuthenticated());
            var carrier = Util.GetCellCarrierName();
            Assert.Equal(carrier, DbUtil.GetLastCarrier("?"));
            // Posting a status 2 CookedDataMsg on the EventBus plays the part of the server's cook
            // acknowledgement.
            EventBus.Post(new CookedDataMsg { status = 2 });
            // UntilSync bounds the wait: anything the agent sends for the ack arrives before its
            // sync request, so no DeviceInfoMsg there means none was sent.
            Assert.DoesNotContain(server.UntilSync(), it => it is DeviceInfoMsg);

            // A stored carrier that differs from the current one is what makes the next ack send
            // device info and store the current carrier.
            using (var db = new XSightDbContext()) db.GlobalSettingsRaws.Put(GlobalSettingsKeys.LAST_CARRIER, "Old Mobile");
            EventBus.Post(new CookedDataMsg { status = 2 });
            Assert.NotNull(server.Take<DeviceInfoMsg>());
            Wait(() => DbUtil.GetLastCarrier("") == carrier);
        }
        finally
        {
            controller.Stop();
        }
    }
}
