/*
 * Wraps a single message string, set by the constructor.
 */
using Newtonsoft.Json;

namespace XSightService.Messengers.models
{
    public class LvEventMessage
    {
        public string msg;
        public LvEventMessage(string msg)
        {
            this.msg = msg;
        }

    }

}
