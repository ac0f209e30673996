// Stand-in for the XSight server (XAS) the agent connects to: authenticates the agent, serves the
// configs of a JSON file, acknowledges and prints what the agent uploads, and passes Live View
// commands typed on standard input to the agent.
// Usage: XSightServer [port (5493)] [config.json (sample-config.json beside the program)]
// Standard input: "notify" pushes a config notify; any other line is sent as a Live View command.
using System.Net;
using System.Net.Sockets;
using Dratavo.Comm.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightServer;

var port = args.Length > 0 ? ushort.Parse(args[0]) : (ushort)5493;
var configPath = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample-config.json"));
var links = new Dictionary<DataLink, string?>();
// Types of every config id seen in the file, so an id dropped from it can be removed by type.
var knownTypes = new Dictionary<string, string?>();
byte lastId = 0;

MessageFactory.Register(typeof(CommPulseMsg), true);
MessageFactory.Register(typeof(DeviceConnectMsg), true);
MessageFactory.Register(typeof(DeviceInfoMsg), true);
MessageFactory.Register(typeof(CookedDataMsg), true);
MessageFactory.Register(typeof(DeviceMuxMsg), true);
MessageFactory.Register(typeof(WatchlistNoticeMsg), true);
MessageFactory.Register(typeof(SmartInfoMsg), true);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Print($"listening on 127.0.0.1:{port}, config {configPath}");
new Thread(Accept) { IsBackground = true }.Start();

string? line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "notify")
    {
        Broadcast(deviceId => new DeviceMuxMsg
        {
            messageType = DeviceMuxMsg.CONFIG,
            payload = new JObject { ["isNotify"] = true, ["bId"] = new JArray(), ["dId"] = deviceId, ["cIds"] = new JArray() }.ToString(Formatting.None)
        });
    }
    else if (line.Length > 0)
    {
        Broadcast(_ => new DeviceMuxMsg { messageType = DeviceMuxMsg.LIVE_VIEW, payload = line });
    }
}
// Standard input closed (e.g. started in the background): keep serving.
Thread.Sleep(Timeout.Infinite);

void Accept()
{
    while (true)
    {
        var client = listener.AcceptTcpClient();
        client.NoDelay = true;
        var link = new DataLink { Name = client.Client.RemoteEndPoint?.ToString() ?? "agent" };
        link.Received += OnReceived;
        link.Closed += (_, _) =>
        {
            lock (links) links.Remove(link);
            Print($"{link.Name} disconnected");
        };
        lock (links) links[link] = null;
        Print($"{link.Name} connected");
        link.Open(client, client.GetStream());
    }
}

void OnReceived(object? sender, Message message)
{
    var link = (DataLink)sender!;
    switch (message)
    {
        case CommPulseMsg:
            link.Send(new CommPulseMsg());
            return;
        case DeviceConnectMsg connect:
            PrintReceived(connect);
            lock (links) links[link] = connect.deviceId;
            var request = JObject.Parse(connect.jsonString ?? "{}");
            var accepted = (string?)request["token"] == (string?)ReadConfig()["token"];
            var authReply = new JObject { ["status"] = 1, ["error"] = accepted ? 0 : 401, ["devInfoInserted"] = accepted && (bool?)request["hasDevInfo"] == true };
            Send(link, new DeviceConnectMsg { id = connect.id, serverUrl = connect.serverUrl, deviceId = connect.deviceId, jsonString = authReply.ToString(Formatting.None) });
            return;
        case DeviceInfoMsg info:
            PrintReceived(info);
            Send(link, new DeviceInfoMsg { id = info.id });
            return;
        case CookedDataMsg cooked:
            PrintCooked(cooked);
            Send(link, new CookedDataMsg { id = cooked.id, status = 2, configId = cooked.configId, config = "" });
            return;
        case DeviceMuxMsg { messageType: DeviceMuxMsg.CONFIG } sync:
            PrintReceived(sync);
            Send(link, GetConfigSyncReply(sync));
            return;
        case SmartInfoMsg smartInfo:
            PrintReceived(smartInfo);
            var output = ReadConfig()["smartInfo"]?[smartInfo.packageName ?? ""];
            if (output == null)
            {
                Print($"no smartInfo for {smartInfo.packageName} in {configPath}");
                return;
            }
            Send(link, new SmartInfoMsg
            {
                id = smartInfo.id, deviceId = smartInfo.deviceId, offset = smartInfo.offset, packageName = smartInfo.packageName,
                versionCode = smartInfo.versionCode, time = smartInfo.time, outputJson = output.ToString(Formatting.None)
            });
            return;
        default:
            // Live View feeds (244/0x2) and watchlist notices are only shown.
            PrintReceived(message);
            return;
    }
}

// Every config of the file whose id the agent lacks is an add; every id the agent holds that the
// file lacks is a rm.
DeviceMuxMsg GetConfigSyncReply(DeviceMuxMsg request)
{
    var sync = JObject.Parse(request.payload ?? "{}");
    var held = sync["cIds"]?.Values<string>().ToHashSet() ?? new HashSet<string?>();
    var configs = ReadConfig()["configs"]?.Children<JObject>().ToList() ?? new List<JObject>();
    var fileIds = configs.Select(it => (string?)it["cId"]).ToList();
    var diffs = new JArray();
    foreach (var config in configs)
    {
        var configId = (string?)config["cId"] ?? "";
        knownTypes[configId] = (string?)config["type"];
        if (!held.Contains(configId))
        {
            diffs.Add(new JObject { ["cId"] = configId, ["type"] = config["type"], ["op"] = "add", ["obj"] = config["obj"] });
        }
    }
    foreach (var configId in held.Where(it => it != null && !fileIds.Contains(it)))
    {
        diffs.Add(new JObject { ["cId"] = configId, ["type"] = knownTypes.GetValueOrDefault(configId!), ["op"] = "rm", ["obj"] = new JArray() });
    }
    var reply = new JObject { ["isNotify"] = false, ["bId"] = new JArray(), ["dId"] = sync["dId"], ["cIds"] = new JArray(fileIds), ["cDiff"] = diffs };
    return new DeviceMuxMsg { id = request.id, messageType = DeviceMuxMsg.CONFIG, payload = reply.ToString(Formatting.None) };
}

JObject ReadConfig()
{
    return JObject.Parse(File.ReadAllText(configPath));
}

void Broadcast(Func<string?, XSightMsg> build)
{
    KeyValuePair<DataLink, string?>[] current;
    lock (links) current = links.ToArray();
    if (current.Length == 0)
    {
        Print("no agent connected");
    }
    foreach (var (link, deviceId) in current)
    {
        var message = build(deviceId);
        // Ids cycle 1..254 like the agent's.
        lastId = (byte)(lastId % 254 + 1);
        message.id = lastId;
        Send(link, message);
    }
}

void Send(DataLink link, XSightMsg message)
{
    Print($"-> {link.Name} {Describe(message)}");
    link.Send(message);
}

void PrintReceived(Message message)
{
    Print($"<- {Describe(message)}");
}

void PrintCooked(CookedDataMsg cooked)
{
    Print($"<- CookedDataMsg id={cooked.id} versionCode={cooked.versionCode} deviceId={cooked.deviceId} configId={cooked.configId} " +
          $"timeOffset={cooked.timeOffset} flags=0x{cooked.flags:x} timeStart={cooked.timeStart} timeEnd={cooked.timeEnd} batteryId={cooked.batteryId}");
    foreach (var (name, entries) in cooked.sections)
    {
        Console.WriteLine($"   {name}: {entries.Count}");
        for (var i = 0; i < entries.Count; i++)
        {
            Console.WriteLine($"     [{i}] {entries[i].ToString(Formatting.None)}");
        }
    }
}

static string Describe(Message message)
{
    return message switch
    {
        DeviceMuxMsg mux => $"DeviceMuxMsg id={mux.id} messageType=0x{mux.messageType:x} {mux.payload}",
        CookedDataMsg cooked => $"CookedDataMsg id={cooked.id} status={cooked.status} configId={cooked.configId} config={cooked.config}",
        _ => $"{message.GetType().Name} {JsonConvert.SerializeObject(message)}"
    };
}

static void Print(string text)
{
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {text}");
}
