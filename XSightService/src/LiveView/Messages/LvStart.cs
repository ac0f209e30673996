/*
 * Handles a start request. A session id that is already running is paused and resumed with the new
 * state, and a request without topics is ignored. Otherwise a new session is built, registered and
 * scheduled.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
using XSightService.Utils;

namespace XSightService.LiveView.Messages;

public class LvStart : LvMessage
{
   [JsonProperty("vId")]
   public int ViewId { get; set; }

   [JsonProperty("vName")]
   public string ViewName { get; set; } = "Not available";

    /// <summary>
    /// Defaults to the time the message object is constructed, which for a deserialized request is
    /// when the payload was parsed, unless the payload supplies it.
    /// </summary>
    public long startTime { get; set; } = Util.GetCurrentTimeMillis;

   [JsonProperty("tlst")]
   public List<TopicIn> Topics { get; set; }

   public override void Process(ILvSessionController sessionController)
   {
      var sessions = sessionController.GetSessions();
      if (sessions.TryGetValue(SessionId, out ILvSession lvSession)) 
      {
         RestartRunningSession(lvSession);
         return;
      }

      if (Topics == null) 
      {
         return;
      }
        StartNewSession(sessionController);
    }

   void StartNewSession(ILvSessionController sessionController)
   {
      var lvSession = new LvSession(this);
      lvSession.CopyDefaultTopicsData(sessionController.GetDefaultTopicData());
      lvSession.OnStart(sessionController);

      lvSession.DoDispTopicsCollect();
      // The session is added only after it has started and begun collecting, and the monitor
      // reinit and collect scheduling run once it is in the controller.
      sessionController.AddSession(SessionId, lvSession);
      Managers.EventBus.Post(new IPC.LiveViewUiMsg());

        sessionController.ReInitSessionsStdMonitors();
      sessionController.ScheduleSessionCollect();
   }

   void RestartRunningSession(ILvSession lvSession)
   {
      lvSession.OnPause(State);
      lvSession.OnResume(State);

      lvSession.DoDispTopicsCollect();
   }
}
