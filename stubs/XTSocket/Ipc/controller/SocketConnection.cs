// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): the connection to one
// socket, answering from its entry in the device file as it is at each call.
using System.Globalization;
using Dratavo.XTSocket.Error;
using Dratavo.XTSocket.Ipc.models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.controller;

/// <summary>
/// The socket's features are its "info" members plus btyInfo and btyCnt. Each battery's hlthPcnt
/// (curCap of ratedCap), remain (curChrg of curCap) and secsFrstUse (since frstUseDt) are worked
/// out from the battery's other values. A socket gone from the device file answers
/// SOCKET_NOT_FOUND.
/// </summary>
internal class SocketConnection : interfaces.Ipc
{
    private const string BATTERIES_INFO = "btyInfo";
    private const string BATTERY_COUNT = "btyCnt";
    private readonly string progId;
    private readonly HashSet<string> subscribedFeatures = new HashSet<string>();
    private JObject config = new JObject();

    internal SocketConnection(string progId)
    {
        this.progId = progId;
    }

    /// <summary>
    /// value maps each feature to its JSON type: string, integer, float, boolean, array or object.
    /// </summary>
    public XTSResponse GetSchema()
    {
        var features = GetFeatures();
        if (features == null)
        {
            return Reply(XTSStatus.SOCKET_NOT_FOUND);
        }
        var schema = new JObject(features.Properties().Select(it => new JProperty(it.Name, it.Value.Type.ToString().ToLowerInvariant())));
        return Reply(XTSStatus.SUCCESS, schema.ToString(Formatting.None));
    }

    public XTSResponse Subscribe(List<string> features)
    {
        var available = GetFeatures();
        if (available == null)
        {
            return Reply(XTSStatus.SOCKET_NOT_FOUND);
        }
        if (features.Count == 0 || features.Any(it => !available.ContainsKey(it)))
        {
            return Reply(XTSStatus.FEATURE_NOT_SUPPORTED);
        }
        subscribedFeatures.UnionWith(features);
        return Reply(XTSStatus.SUCCESS, JsonConvert.SerializeObject(subscribedFeatures));
    }

    /// <summary>
    /// value is an object of the socket's descriptive features plus each requested feature.
    /// </summary>
    public XTSResponse GetInfo(List<Request> features)
    {
        var socket = XTSocket.FindSocket(progId);
        var available = GetFeatures();
        if (socket == null || available == null)
        {
            return Reply(XTSStatus.SOCKET_NOT_FOUND);
        }
        var info = socket["info"]?.DeepClone() as JObject ?? new JObject();
        foreach (var request in features)
        {
            var value = GetValue(available, request);
            if (value == null)
            {
                return Reply(XTSStatus.FEATURE_NOT_SUPPORTED);
            }
            info[request.feature] = value;
        }
        return Reply(XTSStatus.SUCCESS, info.ToString(Formatting.None));
    }

    /// <summary>
    /// The config the server worked out for this socket's batteries; it must be a JSON object. It
    /// is merged over the one applied before and sent back as value.
    /// </summary>
    public XTSResponse Init(JObject config)
    {
        if (GetFeatures() == null)
        {
            return Reply(XTSStatus.SOCKET_NOT_FOUND);
        }
        if (config == null)
        {
            return Reply(XTSStatus.INVALID_INPUT);
        }
        this.config.Merge(config, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        return Reply(XTSStatus.SUCCESS, this.config.ToString(Formatting.None));
    }

    /// <summary>
    /// One reply per requested feature, keyed by the feature; an unknown feature gets
    /// FEATURE_NOT_SUPPORTED.
    /// </summary>
    public Dictionary<string, XTSResponse> RequestData(List<Request> features)
    {
        var available = GetFeatures();
        var replies = new Dictionary<string, XTSResponse>();
        foreach (var request in features)
        {
            var value = available == null ? null : GetValue(available, request);
            replies[request.feature] = available == null ? Reply(XTSStatus.SOCKET_NOT_FOUND)
                : value == null ? Reply(XTSStatus.FEATURE_NOT_SUPPORTED)
                : Reply(XTSStatus.SUCCESS, value.Type == JTokenType.String ? (string?)value : value.ToString(Formatting.None));
        }
        return replies;
    }

    private JObject? GetFeatures()
    {
        var socket = XTSocket.FindSocket(progId);
        if (socket == null)
        {
            return null;
        }
        var features = socket["info"]?.DeepClone() as JObject ?? new JObject();
        var batteries = new JArray((socket[BATTERIES_INFO] as JArray ?? new JArray()).OfType<JObject>().Select(GetBattery));
        features[BATTERIES_INFO] = batteries;
        features[BATTERY_COUNT] = batteries.Count;
        return features;
    }

    private static JObject GetBattery(JObject entry)
    {
        var battery = (JObject)entry.DeepClone();
        var ratedCapacity = (int?)battery["ratedCap"];
        var currentCapacity = (int?)battery["curCap"];
        var currentCharge = (int?)battery["curChrg"];
        if (ratedCapacity > 0 && currentCapacity != null)
        {
            battery["hlthPcnt"] = (int)Math.Round(currentCapacity.Value * 100d / ratedCapacity.Value);
        }
        if (currentCapacity > 0 && currentCharge != null)
        {
            battery["remain"] = (int)Math.Round(currentCharge.Value * 100d / currentCapacity.Value);
        }
        if (DateTimeOffset.TryParse((string?)battery["frstUseDt"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var firstUse))
        {
            battery["secsFrstUse"] = (long)(DateTimeOffset.UtcNow - firstUse).TotalSeconds;
        }
        return battery;
    }

    /// <summary>
    /// Null when the socket has no such feature.
    /// </summary>
    private static JToken? GetValue(JObject features, Request request)
    {
        return features[request.feature];
    }

    private static XTSResponse Reply(XTSStatus status, string? value = null) =>
        new XTSResponse { status = (int)status, value = value };
}
