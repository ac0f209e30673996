// Stand-in for the maker's comm library (Dratavo.Comm.Protocol): message type ids.
namespace Dratavo.Comm.Protocol;

public static class MessageType
{
    public const int COMM_PULSE = 1;
    public const int COOK_DATA = 240;
    public const int DEVICE_INFO = 242;
    public const int DEVICE_CONNECT = 243;
    public const int DEVICE_MUX = 244;
    public const int WATCHLIST_NOTICE = 245;
    public const int SMART_INFO = 246;
}
