using XSightService.Interfaces;
using XSightService.LiveView.Messages;
using DataStore.Utils;

namespace XSightService.LiveView
{
    /// <summary>
    /// Bridges the event bus to an IReceiver by forwarding each live-view message it gets.
    /// </summary>
    public class LvMessageReceiver : IEventReceiver<LvMessage>
    {
        private const string TAG = "LvMessageReceiver";

        private readonly IReceiver iReceiver;
        public LvMessageReceiver(IReceiver iReceiver)
        {
            this.iReceiver = iReceiver;
        }

        public void OnReceive(object sender, LvMessage lvMessage)
        {
            Log.D(TAG, "LvMessageReceiver OnReceive");
            // Null messages are dropped here, so the receiver only ever sees non-null messages.
            if (lvMessage == null)
                return;

            iReceiver.OnLvMessageReceive(lvMessage);
        }
    }
}
