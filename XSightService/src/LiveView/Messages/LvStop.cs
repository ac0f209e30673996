/*
 * Handles a stop request: stops the session and removes it from the controller, then reinitializes
 * the standard monitors and reschedules collection after the removal.
 */
using XSightService.LiveView.Interfaces;

namespace XSightService.LiveView.Messages;

public class LvStop : LvMessage
{
   public override void Process(ILvSessionController sessionController)
   {
      var lvSession = sessionController.GetSession(SessionId);
      
      lvSession.OnStop();
      sessionController.RemoveSession(SessionId);
        
        sessionController.ReInitSessionsStdMonitors();
      sessionController.ScheduleSessionCollect();
   }
}
