// Stand-in for the Windows host API (WinRT Windows.Security.ExchangeActiveSyncProvisioning):
// the device's identity, read from the "deviceInformation" member of the device file.
using Stubs;

namespace Windows.Security.ExchangeActiveSyncProvisioning;

public sealed class EasClientDeviceInformation
{
    private const string SECTION = "deviceInformation";

    public string SystemProductName => (string?)DeviceFile.Section(SECTION)?["systemProductName"] ?? "";
}
