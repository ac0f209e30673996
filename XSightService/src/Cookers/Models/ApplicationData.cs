#pragma warning disable CS1591

using XSightService.Utils;

namespace XSightService.Cookers.Models;

/// <summary>
/// The app events of one period.
/// </summary>
public class ApplicationData {
    public TimePeriod timePeriod { get; }
    public List<AppEvent> appEventAggregate { get; set; } = new List<AppEvent>();

    public ApplicationData(TimePeriod timePeriod) {
        this.timePeriod = timePeriod;
    }
}
