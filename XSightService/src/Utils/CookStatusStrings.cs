/*
 * Fixed status messages that say whether a cook and send can run, why it cannot, or that it
 * succeeded. Because these are const fields, each value is a compile-time constant that is copied
 * into the code that uses it.
 */
#pragma warning disable 1591

namespace XSightService.Utils;

public struct CookStatusStrings {
    public const string CAN_COOK = "Can cook";
    public const string CELLULAR_OR_ROAMING_CONNECTION = "No connection or on cellular/roaming";
    public const string CONTROLLER_NOT_RUNNING = "controller not running";
    public const string DEVICE_ID_UNAVAILABLE = "device Id unavailable";
    public const string DATA_ALREADY_SENT = "All data sent from previous manual cook & send";
    /// <summary>
    /// The text ends with "until " and a trailing space, so it reads as complete only once
    /// something is appended after it.
    /// </summary>
    public const string DATA_UNAVAILABLE_TO_COOK = "No data available to Cook. Please wait until ";
    public const string INCOMPATIBLE_AGENT_VERSION = "Agent version incompatible";
    public const string MESSENGER_NOT_INITIALIZED = "Messenger not initialized or mobicontrol is not enrolled";
    public const string NO_CONNECTION = "No connection";
    public const string NOT_AUTHENTICATED = "Not authenticated";
    public const string SUCCESS = "Successful";
}
