/*
 * String key names for global settings entries, covering collector and cooker run times, upload
 * results, location limits, cooking status, configuration, connection targets and the agent's
 * state. Keeping them here keeps readers and writers on the same key.
 */
namespace DataStore.GlobalSettingsRaws
{
    public static class GlobalSettingsKeys
    {
        public const string AGENT_COOKING_STATUS = "cookingStatus";
        public const string COLLECTOR_LAST_RUN = "lastCollectorRun";
        /// <summary>
        /// Unlike most keys here, this one and the XSight.* and location.* keys use dotted names,
        /// so the literals are not derived from the constant names.
        /// </summary>
        public const string CONTROLLER_START_TIME = "Controller.StartTime";
        public const string COOKER_LAST_RUN = "lastCookerRun";
        public const string COOKER_LAST_UPLOAD_SIZE = "lastUploadSize";
        public const string COOKER_LAST_UPLOAD_TIME = "lastUploadTime";
        public const string LAST_LOCATION_DATA = "location.lastSigLoc";
        public const string MAX_LOCATIONS = "maxLocations";
        public const string MIN_LOC_DISTANCE = "minDistance";
        public const string NEXT_COOKER_TIME = "nextCookerTime";
        public const string PREF_COOK_STATUS = "cookStatus";
        public const string PREF_FIRST_COOK = "isFirstCook";
        public const string PREF_FIRST_WATCHLIST = "firstWatchlist";
        public const string PREF_LAST_CONFIGURATION_REQUEST = "lastConfigurationRequest";
        public const string PREF_LAST_WATCHLIST_NOTICE = "lastWatchlistNotice";
        /// <summary>
        /// XSIGHT_CONFIGURATION and XSIGHT_CONFIG_ID are two distinct keys, one holding the
        /// configuration and the other its identifier.
        /// </summary>
        public const string XSIGHT_CONFIGURATION = "XSight.Config";
        public const string XSIGHT_CONFIG_ID = "XSight.ConfigID";

        public const string EXTRA_SOCKET_CONFIG = "socket_config";
        public const string LOG_LEVEL = "log_level";

        public const string LAST_CARRIER = "lastCarrier";
        public const string LAST_MC_SERVER_ADDRESS = "lastMcServer";
        public const string CONNECTED_XAS_SERVER = "connectXasServer";

        public const string AGENT_STATUS = "agentStatus";
        public const string BATTERY_ID = "batteryId";
    }
}
