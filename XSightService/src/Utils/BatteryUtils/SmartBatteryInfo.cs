using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.Error;

namespace XSightService.Utils.BatteryUtils
{
    /// <summary>
    /// Reads smart-battery details over an XTSocket IPC connection. The string constants below are
    /// the JSON field names used in the provider's responses.
    /// </summary>
    public class SmartBatteryInfo : IBatteryInfo
    {
        private string socketInfo = string.Empty;
        private const string BATTERY_TYPE = "type";
        public const string BATTERIES_INFO = "btyInfo";
        private const string IS_SMART_BATTERY = "isSmrt";
        public const string MFG_BATTERY_ID = "id";
        private const string MANUFACTURER = "mfg";
        private const string MANUFACTURE_DATE = "mfgDt";
        public const string PART_NO = "partNm";
        private const string SERIAL_NUMBER = "serNm";
        private const string FIRST_USE_DATE = "frstUseDt";
        private const string RATED_CAPACITY = "ratedCap";
        private const string CURRENT_CAPACITY = "curCap";
        private const string CURRENT_CHARGE = "curChrg";
        private const string DECOMMISSION_STATUS = "decomStat";
        private const string BASE_CUMULATIVE_CHARGE = "basCumChg";
        private const string TOTAL_CUMULATIVE_CHARGE = "totCumChg";
        private const string SECONDS_SINCE_FIRST_USE = "secsFrstUse";
        private const string HEALTH_PERCENTAGE = "hlthPcnt";
        private const string TIME_TO_EMPTY = "timEmty";
        private const string TIME_TO_FULL = "timFull";
        private const string CYCLE_COUNT = "cycCnt";
        private const string SOCKET_INFO = "sockInfo";
        private const string LEVEL = "remain";
        private const string BATTERY_COUNT = "btyCnt";
        private Ipc? ipc;
        private JObject data = new JObject();

        public Dictionary<string, Socket> Discover()
        {
            // Keyed by ProgId. ToDictionary throws if two sockets share one.
            var socketList = Dratavo.XTSocket.Ipc.controller.XTSocket.Discover("laptop", "smartbattery");
            return socketList.ToDictionary(it => it.ProgId, it => it);
        }

        /// <summary>
        /// Connects, reads the schema, and subscribes to every feature it lists. Returns false if
        /// the schema call fails, the schema is empty or missing, or the subscription fails.
        /// </summary>
        public bool Connect(string socket)
        {
            ipc = Dratavo.XTSocket.Ipc.controller.XTSocket.Connect(socket);
            var result = ipc?.GetSchema();

            if (result == null || !XTSStatusMethods.Is(result.status, XTSStatus.SUCCESS))
            {
                return false;
            }
            JObject availableFeatures = JObject.Parse(result.value ?? "{}");

            if (availableFeatures.Count == 0)
            {
                return false;
            }
            var subscribeList = availableFeatures.Properties().Select(p => p.Name).ToList();
            var response = ipc?.Subscribe(subscribeList);
            if (response == null || !XTSStatusMethods.Is(response.status, XTSStatus.SUCCESS))
            {
                return false;
            }
            return ipc != null;
        }

        /// <summary>
        /// A null feature list returns null without calling the provider. On success, the socket
        /// info is kept and each battery entry is enriched before returning.
        /// </summary>
        public JObject? GetInfo(List<Request>? featureList = null)
        {
            XTSResponse? xtsResponse = featureList != null ? ipc?.GetInfo(featureList) : null;
            if (xtsResponse == null || !XTSStatusMethods.Is(xtsResponse.status, XTSStatus.SUCCESS))
            {
                return null;
            }
            // An empty or missing value makes JObject.Parse throw instead of returning null.
            var jObject = JObject.Parse(xtsResponse.value ?? "");
            SetSocketInfo(jObject);

            jObject[BATTERIES_INFO] = GetBatteryArrayResponse(jObject);
            return jObject;
        }

        private void SetSocketInfo(JObject infoData)
        {
            this.socketInfo = infoData.GetValue(SOCKET_INFO)?.ToString();
        }

        /// <summary>
        /// Copies the top-level manufacturer and socket info into every battery entry, using an
        /// empty string when they are absent. Returns an empty array when the response has no
        /// battery list.
        /// </summary>
        private JArray GetBatteryArrayResponse(JObject infoData)
        {
            if (!infoData.ContainsKey(BATTERIES_INFO))
            {
                return new JArray();
            }
            var batteryInfoArray = infoData.GetValue(BATTERIES_INFO)?.ToObject<JArray>();
            var updatedBatteryInfoArray = new JArray();
            for (int i = 0; i < batteryInfoArray?.Count; i++)
            {
                var currBatteryInfo = batteryInfoArray[i].ToObject<JObject>();
                if (currBatteryInfo != null)
                {
                    currBatteryInfo[MANUFACTURER] = infoData.GetValue(MANUFACTURER) ?? "";
                    currBatteryInfo[SOCKET_INFO] = infoData.GetValue(SOCKET_INFO) ?? "";
                    updatedBatteryInfoArray.Add(currBatteryInfo);
                }
            }
            return updatedBatteryInfoArray;
        }

        public bool Init(JObject input)
        {
            // Only a status of exactly 1 counts as success.
            return ipc?.Init(input)?.status == 1;
        }

        /// <summary>
        /// On success, stores the whole battery-info response, whose "value" member Get later
        /// parses as the battery array. On any failure, the previously stored data is kept.
        /// </summary>
        public bool RequestData(List<Request> featureList)
        {
            if (featureList.Count == 0)
            {
                return false;
            }
            var responseList = ipc?.RequestData(featureList);
            if (responseList == null)
            {
                return false;
            }
            var dataResponse = responseList.GetValueOrDefault(BATTERIES_INFO, null);
            if (dataResponse == null)
            {
                return false;
            }
            if (!XTSStatusMethods.Is(dataResponse.status, XTSStatus.SUCCESS))
            {
                return false;
            }
            this.data = JObject.Parse(dataResponse.ToJSON());
            return true;
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// btyNo is a zero-based index into the array from the last successful RequestData. An
        /// out-of-range index throws. The typed getters below convert the returned token through
        /// dynamic at run time.
        /// </summary>
        public dynamic? Get(int btyNo, string feature)
        {
            var jArray = JArray.Parse((data["value"]).ToString());
            var jObject = jArray[btyNo].ToObject<JObject>();
            return jObject.ContainsKey(feature) ? jObject.GetValue(feature) : null;
        }

        public int? GetCurrentCapacity(int btyNo) => Get(btyNo, CURRENT_CAPACITY);

        public int? GetCurrentCharge(int btyNo) => Get(btyNo, CURRENT_CHARGE);

        public int? GetCycleCount(int btyNo) => Get(btyNo, CYCLE_COUNT);

        public int? GetRatedCapacity(int btyNo) => Get(btyNo, RATED_CAPACITY);

        public string? GetBatteryId(int btyNo) => Get(btyNo, MFG_BATTERY_ID);

        public string? GetFirstUseDate(int btyNo) => Get(btyNo, FIRST_USE_DATE);

        public string? GetManufactureDate(int btyNo) => Get(btyNo, MANUFACTURE_DATE);

        public string? GetManufacturer(int btyNo) => Get(btyNo, MANUFACTURER);

        public string? GetPartNumber(int btyNo) => Get(btyNo, PART_NO);

        public int? GetHealth(int btyNo) => Get(btyNo, HEALTH_PERCENTAGE);

        public string? GetSerialNumber(int btyNo) => Get(btyNo, SERIAL_NUMBER);

        public int? GetLevel(int btyNo) => Get(btyNo, LEVEL);

        public string GetSocketInfo()
        {
            return socketInfo;
        }

        /// <summary>
        /// Requires a successful RequestData first, because the initial data has no "value" member.
        /// </summary>
        public int GetBatteryCount()
        {
            var jArray = JArray.Parse((data["value"]).ToString());
            return jArray.Count;
        }
    }
}
