/*
 * Contract for reacting to a communication reconnect through a single handler.
 */
namespace XSightService.Messengers.Interfaces;

public interface ICommReconnect {
    void HandleCommReconnect();
}
