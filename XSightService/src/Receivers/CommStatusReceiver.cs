using DataStore.Utils;
using XSightService.Interfaces;
using XSightService.Model;

namespace XSightService.Receivers
{
    public class CommStatusReceiver : IEventReceiver<CommStatusMsg>
    {
        private const string TAG = nameof(CommStatusReceiver);
        private readonly IReceiver iReceiver;

        public CommStatusReceiver(IReceiver iReceiver)
        {
            this.iReceiver = iReceiver;
        }

        /// <summary>
        /// A connected status passes on the authentication flag. Every other status is reported as
        /// a disconnect.
        /// </summary>
        public void OnReceive(object? sender, CommStatusMsg comm)
        {
            Log.D(TAG, "ConnStatusReceiver OnReceive");
            if (comm.isConnected)
            {
                this.iReceiver.OnCommConnected(comm.isAuthenticated);
            }
            else
            {
                this.iReceiver.OnCommDisconnected();
            }
        }
    }
}
