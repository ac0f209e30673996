namespace XSightService.LiveView.Models
{
    /// <summary>
    /// Names for the LvError codes the socket monitor reports.
    /// </summary>
    public static class LvErrorCode
    {
        public const int NoData = LvError.ERROR_FIELD_IS_NULL;
        public const int FailToConnect = LvError.ERROR_SOCKET_CONNECTION_FAILED;
        public const int InvalidType = LvError.ERROR_MISMATCHED_DATATYPE;
    }
}
