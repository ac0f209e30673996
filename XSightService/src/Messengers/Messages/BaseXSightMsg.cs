/*
 * Base for the XSight messages, whose type codes 240 to 246 follow on from a fixed base, and each
 * of which carries a one-byte id after the base payload. The id is written last when serializing
 * and read last when deserializing, so both sides must keep this order.
 */
using Dratavo.Comm.Protocol;

namespace XSightService.Messengers.Messages
{
    public class BaseXSightMsg : Message
    {
        private const int MIN_XSIGHT_MSG = 240;

        public const int COOKED_DATA_MSG  = MIN_XSIGHT_MSG;
        public const int AGENT_CONFIG_MSG = MIN_XSIGHT_MSG + 1;
        public const int DEVICE_INFO_MSG  = MIN_XSIGHT_MSG + 2;
        public const int DEVICE_CONNECT_MSG = MIN_XSIGHT_MSG + 3;
        public const int DEVICE_MUX_MSG = MIN_XSIGHT_MSG + 4;
        public const int WATCHLIST_NOTICE_MSG = MIN_XSIGHT_MSG + 5;
        public const int SMART_INFO_MSG = MIN_XSIGHT_MSG + 6;

        public byte id { get; set; }

        public BaseXSightMsg(int MSG_ID) : base(MSG_ID)
        {
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            base.SerializePayload(writer);
            writer.Write(id);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            base.DeserializePayload(reader);
            id = reader.ReadByte();
        }
    }
}
