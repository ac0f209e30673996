/*
 * Keeps live view sessions keyed by integer id, supplies default per-topic result queues,
 * reinitializes the standard monitors of its sessions, schedules session collection and sends
 * DeviceMuxMsg messages.
 */
#pragma warning disable CS1591
using System.Collections.Generic;
using XSightService.LiveView.Models;
using XSightService.Messengers.Messages;

namespace XSightService.LiveView.Interfaces;

public interface ILvSessionController {
    Dictionary<int, ILvSession> GetSessions();
    ILvSession GetSession(int sessionId);
    void AddSession(int sessionId, LvSession session);
    void RemoveSession(int sessionId);
    Dictionary<int, Queue<Result>> GetDefaultTopicData();
    void ReInitSessionsStdMonitors();
    void ScheduleSessionCollect();
    void Send(DeviceMuxMsg deviceMuxMsg);
}
