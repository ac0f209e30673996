/*
 * Contract for objects that serialize themselves to a JSON string.
 */
namespace XSightService.LiveView.Interfaces;

public interface IJson {
    string ToJson();
}
