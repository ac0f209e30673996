using DataStore.Utils;

namespace XSightUI.Utils
{
    public static class ConfigUtil
    {
        /// <summary>
        /// True once the device-management agent has written the XSight token and server
        /// addresses into pdb.ini, which the agent needs to reach its server.
        /// </summary>
        public static bool IsMcConfigSynced()
        {
            var pdbValues = McUtils.GetPdbValues();
            return !string.IsNullOrEmpty(pdbValues.GetValueOrDefault("XSight.Token"))
                   && !string.IsNullOrEmpty(pdbValues.GetValueOrDefault("XSight.serveraddresses"));
        }
    }
}
