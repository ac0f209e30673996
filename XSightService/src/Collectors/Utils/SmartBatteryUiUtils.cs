/*
 * Copies smart battery and socket data into status messages. It fills the socket version into
 * AgentStatusMsg, per-battery fields into XtSocketMsg, and a list of sockets with their batteries'
 * details. Missing text values become "NO DATA" and missing numbers become -1. UpdateUi compares
 * each slot's current battery id with the last stored raw for that slot, and it posts an
 * AgentStatusMsg when any id differs.
 */
using System.Collections.Generic;
using System.Linq;
using DataStore;
using DataStore.CollectorRaws;
using IPC;
using IPC.Models;
using Microsoft.EntityFrameworkCore;
using XSightService.Managers;
using XSightService.Model;
using XSightService.Utils;
using XSightService.Utils.BatteryUtils;

namespace XSightService.Collectors.Utils;

public static class SmartBatteryUiUtils
{
    public static void GetSocketInfo(AgentStatusMsg agentStatusMsg, SocketData? socket)
    {
        agentStatusMsg.socketVersion = socket?.socket?.GetSocketInfo() ?? "";
    }

    public static void GetSocketInfo(XtSocketMsg xtSocketMsg, SocketData? socket)
    {
        xtSocketMsg.batteryDetails.Clear();
        // When socket or its inner socket is null, i < null is false, so the loop never runs and
        // the list stays empty after Clear.
        for (var i = 0; i < socket?.socket?.GetBatteryCount(); i++)
        {
            var batteryMsg = new BatteryMsg
            {
                id = socket?.socket?.GetBatteryId(i) ?? "NO DATA",
                ratedCapacity = socket?.socket?.GetRatedCapacity(i) ?? -1,
                mfd = socket?.socket?.GetManufactureDate(i) ?? "NO DATA",
                currCapacity = socket?.socket?.GetCurrentCapacity(i) ?? -1,
                currCharge = socket?.socket?.GetCurrentCharge(i) ?? -1,
                health = socket?.socket?.GetHealth(i) ?? -1,
                serialNo = socket?.socket?.GetSerialNumber(i) ?? "NO DATA",
                cycleCount = socket?.socket?.GetCycleCount(i) ?? -1,
                partNo = socket?.socket?.GetPartNumber(i) ?? "NO DATA",
                isAuthenticated = DbUtil.GetSocketConfig() != null,
                deviceManufacturer = GetManufacturer(socket) ?? "NO DATA",
                level = socket?.socket?.GetLevel(i) ?? -1
            };
            xtSocketMsg.batteryDetails.Add(batteryMsg);
        }
    }

    public static string? GetManufacturer(SocketData? socket)
    {
        return socket?.socket?.GetInfo(SmartBatteryCollector.GetBatteryDataRequest())?.GetValue("mfg")?.ToObject<string>();
    }

    public static void UpdateUi(IBatteryInfo batteryInfo)
    {
        // Any stops at the first changed slot, so at most one message is posted; with zero
        // batteries nothing is posted.
        if (Enumerable.Range(0, batteryInfo.GetBatteryCount()).Any(it =>
                IsBatteryReinsertOrRemove(it, batteryInfo.GetBatteryId(it))))
            EventBus.Post<AgentStatusMsg>(new AgentStatusMsg());
    }

    private static bool IsBatteryReinsertOrRemove(int slot, string batteryId)
    {
        using var dbContext = new XSightDbContext();
        // If the slot has no stored raw, the result is null, which differs from any id, so an
        // empty slot history counts as a change.
        return dbContext.SmartBatteryRaws
                   .Where(it => it.slot == slot).GetRawBefore(long.MaxValue)
                   ?.batteryId != batteryId;
    }

    public static void GetSmartBatteryDetails(AgentStatusMsg agentStatusMsg, Dictionary<string, SocketData> connectedSockets)
    {
        // RequestData is called on every connected socket here, refreshing its data, and only
        // sockets where it returns true are listed.
        agentStatusMsg.socketList = connectedSockets.Values
            .Where(it => it.socket.RequestData(SmartBatteryCollector.GetBatteryDataRequest()))
            .Select(GetSocketDetails)
            .ToList();
    }

    private static SocketDetails GetSocketDetails(SocketData socket)
    {
        return new SocketDetails
        {
            socketId = socket.progId,
            socketName = socket.socketName,
            smartBatteryList = GetAllSmartBatteryDetails(socket)
        };
    }

    private static List<SmartBatteryDetails> GetAllSmartBatteryDetails(SocketData socket)
    {
        return Enumerable.Range(0, socket.socket.GetBatteryCount())
            .Select(it => GetSmartBatteryDetails(socket.socket, it))
            .ToList();
    }

    private static SmartBatteryDetails GetSmartBatteryDetails(IBatteryInfo batteryInfo, int btyNo)
    {
        return new SmartBatteryDetails
        {
            manufacturer = batteryInfo.GetManufacturer(btyNo),
            manufacturerDate = batteryInfo.GetManufactureDate(btyNo),
            ratedCapacity = batteryInfo.GetRatedCapacity(btyNo) ?? default,
            firstUseDate = batteryInfo.GetFirstUseDate(btyNo),
            batteryID = batteryInfo.GetBatteryId(btyNo),
            partNumber = batteryInfo.GetPartNumber(btyNo),
            config = DbUtil.GetSocketConfig() ?? string.Empty
        };
    }
}
