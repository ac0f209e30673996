/*
 * Builds three read-only cook timing integers from the server's name/value entries in its
 * constructor. Each property is set once from a key lookup and never changes afterwards.
 */
using XSightService.Configuration.Utils;
using Newtonsoft.Json;

namespace XSightService.Configuration.Models;

/// <summary>
/// Cook timings. A missing or disabled key gives the defaults of 60 and 180.
/// </summary>
public class CookConfig
{
    private const int DEFAULT_COOKEDMSG_SEND_PERIOD = 60;
    private const int DEFAULT_COOKER_PERIOD = 180;

    public const string COOKER_SEND_PERIOD = "cookedMsgSendPeriod";
    public const string COOKER_SEND_TIME = "cookedMsgSendTime";
    public const string COOKER_PERIOD = "cookersPeriod";
    public const string COOKER_TEMP_COLD = "tempCold";
    public const string COOKER_TEMP_HOT = "tempHot";

    public CookConfig(List<ConfigValues> configValues)
    {
        // Example: {name:"cookedMsgSendPeriod", value:"30"} gives 30. Without that entry,
        // FindConfig gives null and the ?? picks 60.
        cookedMsgSendPeriod = ConfigUtil.FindConfig<int>(COOKER_SEND_PERIOD, configValues) ?? DEFAULT_COOKEDMSG_SEND_PERIOD;
        cookerPeriod = ConfigUtil.FindConfig<int>(COOKER_PERIOD, configValues) ?? DEFAULT_COOKER_PERIOD;
        // The send time has no named default constant. An absent key gives 0 through the inline
        // fallback.
        cookedMsgSendTime = ConfigUtil.FindConfig<int>(COOKER_SEND_TIME, configValues) ?? 0;
    }
    public int cookedMsgSendPeriod { get; }
    public int cookerPeriod { get; }
    public int cookedMsgSendTime { get; }
}
