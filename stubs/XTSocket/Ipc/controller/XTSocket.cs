// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): discovery of and
// connection to the sockets, which are the "smartBatterySockets" of the device file.
using Dratavo.XTSocket.Ipc.models;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Dratavo.XTSocket.Ipc.controller;

/// <summary>
/// A socket entry holds progId, deviceType, socketType, type, host, name, its descriptive
/// features under "info" and its batteries under "btyInfo".
/// </summary>
public static class XTSocket
{
    private const string SECTION = "smartBatterySockets";

    public static IEnumerable<Socket> Discover(string deviceType, string socketType) =>
        GetSockets()
            .Where(it => string.Equals((string?)it["deviceType"], deviceType, StringComparison.OrdinalIgnoreCase)
                         && string.Equals((string?)it["socketType"], socketType, StringComparison.OrdinalIgnoreCase))
            .Select(it => new Socket((string?)it["progId"] ?? "", (string?)it["type"] ?? "",
                (string?)it["host"] ?? "", (string?)it["name"] ?? ""))
            .ToList();

    /// <summary>
    /// Null when no socket has that ProgId.
    /// </summary>
    public static interfaces.Ipc? Connect(string progId) =>
        FindSocket(progId) == null ? null : new SocketConnection(progId);

    internal static JObject? FindSocket(string progId) =>
        GetSockets().FirstOrDefault(it => (string?)it["progId"] == progId);

    private static IEnumerable<JObject> GetSockets() =>
        (DeviceFile.Section(SECTION) as JArray ?? new JArray()).OfType<JObject>();
}
