/*
 * Handles a resume request: looks up the session by id, resumes it with the message's state and
 * triggers display topic collection.
 */
using XSightService.LiveView.Interfaces;

namespace XSightService.LiveView.Messages;

public class LvResume : LvMessage
{
    public override void Process(ILvSessionController sessionController)
    {
        var session = sessionController.GetSession(SessionId);
        session.OnResume(State);

        session.DoDispTopicsCollect();
    }
}
