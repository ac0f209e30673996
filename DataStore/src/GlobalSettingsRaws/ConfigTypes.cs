/*
 * Short string identifiers for configuration types, collected so every user refers to the same
 * literal.
 */
namespace DataStore.GlobalSettingsRaws
{
    public static class ConfigTypes
    {
        public const string PROFILE = "prof";
        public const string COOK_CFG = "cookCfg";
        public const string LOG_CFG = "logCfg";
        public const string SABHA = "sabha";
        public const string XAS_CFG = "xasCfg";
        public const string APP_EXCEPTION = "sysBILst";
        public const string LIVE_VIEW = "lvCfg";
        public const string SHARED_TOPIC = "shrTopic";
        public const string WINDOW_CFG = "wndCfg";
    }
}
