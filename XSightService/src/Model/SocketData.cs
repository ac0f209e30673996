/*
 * Associates a program id with an IBatteryInfo source, plus a socket name and an isInitialized
 * flag that start empty and false.
 */
using XSightService.Utils.BatteryUtils;

namespace XSightService.Model
{
    public class SocketData
    {
        public string progId { get; set; }
        public IBatteryInfo socket { get; set; }
        public string socketName { get; set; } = string.Empty;   
        public bool isInitialized { get; set; } = false;

        public SocketData(string progId, IBatteryInfo socket)
        {
            this.progId = progId;
            this.socket = socket;
        }
    
    }
}
