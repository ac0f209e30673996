/*
 * Immutable value holding the device's connection flags: whether it is connected, and whether the
 * link is Wi-Fi, cellular, roaming or Ethernet, all set once by the constructor.
 */
namespace XSightService.Utils;

public struct ConnectionStatus
{
    public bool isConnected { get; }

    public bool isWifi { get; }

    public bool isCellular { get; }

    public bool isRoaming { get; }

    public bool isEthernet { get; }

    public ConnectionStatus(bool isConnected, bool isWifi, bool isCellular, bool isRoaming, bool isEthernet)
    {
        this.isConnected = isConnected;
        this.isWifi = isWifi;
        this.isCellular = isCellular;
        this.isRoaming = isRoaming;
        this.isEthernet = isEthernet;
    }
}
