/*
 * Control surface of the service: start, connect, check in, reschedule for changed configs,
 * collect, cook on demand, build status messages, disconnect, stop and sleep.
 */
using System.Collections.Generic;
using XSightService.Configuration.Models;
using IPC;

namespace XSightService.Interfaces;

public interface IXSightController {
    void Start();
    void Connect();
    void CheckIn();
    void Schedulers(HashSet<string> changedConfigs);
    void DoCollection();
    void ManualCook();
    LiveViewUiMsg GetLvUiMsg();
    AgentStatusMsg GetAgentStatusMsg();
    XtSocketMsg GetXtSocketMsg();
    void Disconnect();
    void Stop();
    void OnSleep();
}
