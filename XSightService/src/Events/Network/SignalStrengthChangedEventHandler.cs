/*
 * Delegate for events that carry signal strength details in SignalStrengthEventArgs.
 */
#pragma warning disable 1591

namespace XSightService.Events.Network;

public delegate void SignalStrengthChangedEventHandler(object sender, SignalStrengthEventArgs args);
