using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using XSightService.LiveView.Interfaces;

namespace XSightService.LiveView.Utils
{
    public static class JsonUtils
    {
        /// <summary>
        /// Null-valued properties are left out of the output rather than written as null.
        /// </summary>
        public static String ToJson(IJson json)
        {
           return JsonConvert.SerializeObject(json, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

    }
}
