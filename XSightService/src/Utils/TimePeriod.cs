namespace XSightService.Utils;

/// <summary>
/// A collection or cook window in epoch milliseconds, (startTime, endTime] as GetByTime reads it.
/// </summary>
public class TimePeriod
{
    public long startTime { get; }

    public long endTime { get; }

    public TimePeriod(long startTime, long endTime)
    {
        this.startTime = startTime;
        this.endTime = endTime;
    }
}
