/*
 * Location source that is started and stopped and exposes its last coordinate, which may be null.
 */
#pragma warning disable CS1591
using XSightService.Cookers.Location;

namespace XSightService.LiveView.Interfaces;

public interface ILocationApi {
    void Start();
    Coordinate? lastLocation { set; get; }
    void Stop();
}
