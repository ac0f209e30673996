using XSightService.Configuration.Utils;

namespace XSightService.Configuration.Models;

/// <summary>
/// XSight server settings. serverAddress is a comma list of "host[:port]"; reconnectAttemptTimeout
/// is in seconds and stays null when the key is missing or disabled.
/// </summary>
public class MessengerConfig
{
    public const string CONFIG_SERVER_ADDRESS = "serverAddress";
    public const string CONFIG_RECONNECT_TIMEOUT = "reconnectAttemptTimeout";

    public MessengerConfig(List<ConfigValues> configValues)
    {
        serverAddress = ConfigUtil.FindConfig(CONFIG_SERVER_ADDRESS, configValues) ?? "";
        reconnectAttemptTimeout = ConfigUtil.FindConfig<int>(CONFIG_RECONNECT_TIMEOUT, configValues);
    }

    public string serverAddress { get; }
    public int? reconnectAttemptTimeout { get; }
}
