/*
 * Contravariant receiver contract: OnReceive gets the sender and a payload of type T.
 */
namespace XSightService.Interfaces;

public interface IEventReceiver<in T> {
    void OnReceive(object sender, T t);
}
