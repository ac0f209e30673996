// Stand-in for the maker's smart-battery socket library (Dratavo.XTSocket): reply statuses.
namespace Dratavo.XTSocket.Error;

public enum XTSStatus
{
    FAILURE = 0,
    SUCCESS = 1,
    SOCKET_NOT_FOUND = 2,
    FEATURE_NOT_SUPPORTED = 3,
    INVALID_INPUT = 4
}

public static class XTSStatusMethods
{
    public static bool Is(int status, XTSStatus expected) => status == (int)expected;
}
