/*
 * Passes each received config sync message to the IReceiver given at construction and then posts
 * an agent status update. A null message is dropped without either step.
 */
using DataStore.Utils;
using XSightService.Configuration.Models;
using XSightService.Interfaces;
using XSightService.Managers;

namespace XSightService.Receivers
{
    public class XSightConfigReceiver : IEventReceiver<ConfigSyncMsg>
    {
        private const string TAG = nameof(XSightConfigReceiver);
        private readonly IReceiver iReceiver;

        public XSightConfigReceiver(IReceiver iReceiver)
        {
            this.iReceiver = iReceiver;
        }

        public void OnReceive(object sender, ConfigSyncMsg xsightConfig)
        {
            Log.D(TAG, "XSightConfigReceiver OnReceive");
            if (xsightConfig == null)
            {
                return;
            }
            iReceiver.OnXSightConfigReceive(xsightConfig);
            EventBus.Post(new IPC.AgentStatusMsg());
        }
    }
}
