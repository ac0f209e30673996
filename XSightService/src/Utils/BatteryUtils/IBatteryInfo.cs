/*
 * Battery access contract: Discover returns sockets keyed by string, Connect takes such a string
 * and reports success, and Init and RequestData set up and fetch features. Every per-battery
 * getter takes a battery number and returns a nullable value, while GetBatteryCount gives the
 * number of batteries.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.models;

namespace XSightService.Utils.BatteryUtils;

/// <summary>
/// Should only wrap methods of the library AcquireXSightInfoCs.dll
/// Should not contain logic of other kind
/// </summary>
#pragma warning disable CS1591
public interface IBatteryInfo {
    Dictionary<string, Socket> Discover();
    bool Connect(string socket);
    JObject GetInfo(List<Request>? featureList = null);
    bool Init(JObject input);
    bool RequestData(List<Request> featureList); // Used in testing DataService
    void Disconnect();
    object? Get(int btyNo, string feature);
    string? GetPartNumber(int btyNo);
    int? GetCycleCount(int btyNo);
    string? GetManufacturer(int btyNo);
    string? GetBatteryId(int btyNo);
    int? GetRatedCapacity(int btyNo);
    int? GetCurrentCharge(int btyNo);
    int? GetCurrentCapacity(int btyNo);
    string? GetManufactureDate(int btyNo);
    string? GetFirstUseDate(int btyNo);
    int? GetHealth(int btyNo);
    string? GetSerialNumber(int btyNo);
    int? GetLevel(int btyNo);
    string GetSocketInfo();
    int GetBatteryCount();
}
