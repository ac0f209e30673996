/*
 * Passes this message's State value to the session's OnPause handler.
 */
using DataStore.Utils;
using Newtonsoft.Json;
namespace XSightService.LiveView.Messages
{
    public class LvPause : LvMessage
    {
        public override void Process(Interfaces.ILvSessionController sessionController)
        {
            sessionController.GetSession(SessionId).OnPause(State);
        }
    }
}
