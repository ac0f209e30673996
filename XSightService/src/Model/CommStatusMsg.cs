/*
 * Snapshot of connection and authentication state that CommMessenger posts on the EventBus after a
 * disconnect or a successful authentication.
 */
using XSightService.Messengers;

namespace XSightService.Model
{
    public class CommStatusMsg
    {
        public bool isConnected { get; set; }
        public bool isAuthenticated { get; set; }

        public CommStatusMsg(bool isConnected, bool isAuthenticated)
        {
            this.isConnected = isConnected;
            this.isAuthenticated = isAuthenticated;
        }
    }
}
