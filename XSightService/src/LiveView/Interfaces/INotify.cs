/*
 * Receives data for an integer topic id as an untyped object.
 */
#pragma warning disable CS1591

namespace XSightService.LiveView.Interfaces;

public interface INotify {
    void Notify(int topicId, object data);
}
