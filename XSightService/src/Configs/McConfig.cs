using DataStore.Utils;

namespace XSightService.Configs;

/// <summary>
/// The device-management agent's configuration ("Section.Key" → value); empty while it is not
/// enrolled.
/// </summary>
public static class McConfig
{
    public static Dictionary<string, string> GetMcConfig()
    {
        return McUtils.GetPdbValues();
    }
}
