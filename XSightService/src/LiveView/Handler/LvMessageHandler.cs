/*
 * Turns a raw LiveView JSON payload into the matching concrete LvMessage. The payload is parsed
 * once to read its trimmed "typ" field, and that text is parsed into an LvMessageType. The switch
 * then deserializes the whole payload a second time into the class for that type. Malformed JSON
 * surfaces as LvJsonParseError, and an unknown or unmapped type as LvMessageTypeError. A
 * dictionary extension also builds TopicOut lists.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using XSightService.LiveView.Enums;
using XSightService.LiveView.Exceptions;
using XSightService.LiveView.Messages;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Handler
{
    public static class LvMessageHandler
    {
        private const string TAG = nameof(LvMessageHandler);

        private static void DecodeMessageEnum(string message, out LvMessageType result)
        {
            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric text, so "99" can
                // yield an undefined value that only the switch default rejects; any parse failure
                // is rethrown as LvMessageTypeError.
                result = Enum.Parse<LvMessageType>(message);
            }
            catch
            {
                throw new LvMessageTypeError(message);
            }
        }

        private static void DecodeMessage(string payload, out string message, out LvMessageType result)
        {
            try
            {
                var jsonMessage = JObject.Parse(payload);
                // A missing typ token interpolates to an empty string, which then fails the enum
                // parse instead of throwing here.
                message = $"{jsonMessage.SelectToken("$.typ")}".Trim();
            }
            catch (JsonReaderException)
            {
                throw new LvJsonParseError();
            }
            
            DecodeMessageEnum(message, out result);
        }

        public static LvMessage DeserializePayload(string payload)
        {
            Log.D(TAG, "SerializePayload");
            DecodeMessage(payload, out var message, out var msgResult);

            return msgResult switch
            {
                LvMessageType.Start => JsonConvert.DeserializeObject<LvStart>(payload),
                LvMessageType.Stop => JsonConvert.DeserializeObject<LvStop>(payload),
                LvMessageType.Pause => JsonConvert.DeserializeObject<LvPause>(payload),
                LvMessageType.Resume => JsonConvert.DeserializeObject<LvResume>(payload),
                LvMessageType.GetDeviceDetails => JsonConvert.DeserializeObject<LvGetDeviceDetails>(payload),
                LvMessageType.GetTimeSlice => JsonConvert.DeserializeObject<LvGetTimeSlice>(payload),
                LvMessageType.SaveSess => JsonConvert.DeserializeObject<LvSaveSession>(payload),
                LvMessageType.GetDeviceFlag => JsonConvert.DeserializeObject<LvGetDeviceFlag>(payload),
                LvMessageType.BuildTable => JsonConvert.DeserializeObject<LvBuildTable>(payload),
                _ => throw new LvMessageTypeError(message),
            };
        }

        public static List<TopicOut> ToTopicList(this Dictionary<int, Result> dictionary)
        {
            // Each entry becomes one topic holding a single result, e.g. {4: r} gives [TopicOut(4,
            // [r])].
            return dictionary.Select(keyValuePair => new TopicOut(keyValuePair.Key, new List<Result>() { keyValuePair.Value })).ToList();
        }
    }
}
