/*
 * Handles the server's reply to a cooked-data message. A null message is ignored; otherwise the
 * status goes to the IReceiver given at construction.
 */
using DataStore.Utils;
using System.Transactions;
using XSightService.Interfaces;
using XSightService.Managers;
using XSightService.Messengers.Messages;
using XSightService.Utils;

namespace XSightService.Receivers
{
    public class CookedMsgResponseReceiver : IEventReceiver<CookedDataMsg>
    {
        private const string TAG = nameof(CookedMsgResponseReceiver);
        private readonly IReceiver iReceiver;

        public CookedMsgResponseReceiver(IReceiver iReceiver)
        {
            this.iReceiver = iReceiver;
        }

        public void OnReceive(object sender, CookedDataMsg cookResponseMsg)
        {
            Log.D(TAG, "CookedMsgResponseReceiver OnReceive: ");
            if (cookResponseMsg == null)
            {
                return;
            }

            Log.D(TAG, "status:" + cookResponseMsg.status + ", configID - " + cookResponseMsg.configId);
            iReceiver.OnCookedMsgResponseStatus(cookResponseMsg.status);
            // Only status 2 also posts an agent status update; other values reach the IReceiver
            // alone.
            if (cookResponseMsg.status == 2)
            {
                EventBus.Post(new IPC.AgentStatusMsg());
            }
        }
    }
}
