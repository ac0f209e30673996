/*
 * Base class for live-view messages. It holds the header fields shared by every message,
 * serialized under short JSON names, and requires each subclass to implement Process.
 * SendFeedMessage serializes the whole derived object and hands it to the session controller.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Messages
{
    public abstract class LvMessage : Interfaces.IJson
    {
        public abstract void Process(Interfaces.ILvSessionController sessionController);

        [JsonProperty(PropertyName = "typ")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "mode")]
        public string Mode { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "sId")]
        public int SessionId { get; set; }

        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        protected void SendFeedMessage(Interfaces.ILvSessionController sessionController)
        {
            // SerializeObject uses the runtime type, so subclass properties such as devLst and
            // style are included in the payload.
            var message = new Messengers.Messages.DeviceMuxMsg { messageType = Messengers.Messages.DeviceMuxMsg.LV_MSG_TYPE, payload = JsonConvert.SerializeObject(this) };
            sessionController.Send(message);
            Log.D("Feed", $"SendFeedMessage {message.payload}");
        }

        public string ToJson()
        {
           return JsonUtils.ToJson(this);
        }
    }
}
