// Stand-in for the Windows host API (WinRT Windows.Devices.Sensors): the accelerometer, read from
// the "accelerometer" member of the device file.
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Foundation;

namespace Windows.Devices.Sensors;

public enum AccelerometerReadingType
{
    Standard = 0
}

/// <summary>
/// The device has an accelerometer when the device file has an "accelerometer" member. When its
/// "readings" change, each listed reading (in g) is raised through ReadingChanged in order, one per
/// ReportInterval.
/// </summary>
public sealed class Accelerometer
{
    private const string SECTION = "accelerometer";
    private const uint DEFAULT_REPORT_INTERVAL = 100;
    private static readonly object LOCK_OBJECT = new object();
    private static readonly Dictionary<AccelerometerReadingType, Accelerometer> accelerometers = new();
    private uint reportInterval;

    public event TypedEventHandler<Accelerometer, AccelerometerReadingChangedEventArgs>? ReadingChanged;

    private Accelerometer(AccelerometerReadingType readingType)
    {
        ReadingType = readingType;
        DeviceFile.Changed += OnDeviceFileChanged;
    }

    public AccelerometerReadingType ReadingType { get; }

    public uint MinimumReportInterval => (uint?)DeviceFile.Section(SECTION)?["minimumReportInterval"] ?? 0;

    /// <summary>
    /// 0 restores the sensor's default; a value under MinimumReportInterval is raised to it.
    /// </summary>
    public uint ReportInterval
    {
        get => reportInterval == 0 ? Math.Max(DEFAULT_REPORT_INTERVAL, MinimumReportInterval) : reportInterval;
        set => reportInterval = value == 0 ? 0 : Math.Max(value, MinimumReportInterval);
    }

    public static Accelerometer GetDefault() => GetDefault(AccelerometerReadingType.Standard);

    /// <summary>
    /// Null without such a sensor; unannotated, as the projection is.
    /// </summary>
    public static Accelerometer GetDefault(AccelerometerReadingType readingType)
    {
        var section = DeviceFile.Section(SECTION);
        if (section == null)
        {
            return null!;
        }
        var readingTypes = section["readingTypes"]?.Values<string>() ?? new[] { nameof(AccelerometerReadingType.Standard) };
        if (!readingTypes.Contains(readingType.ToString(), StringComparer.OrdinalIgnoreCase))
        {
            return null!;
        }
        lock (LOCK_OBJECT)
        {
            if (!accelerometers.TryGetValue(readingType, out var accelerometer))
            {
                accelerometer = new Accelerometer(readingType);
                accelerometers[readingType] = accelerometer;
            }
            return accelerometer;
        }
    }

    private void OnDeviceFileChanged(JObject before, JObject after)
    {
        var readings = after[SECTION]?["readings"] as JArray;
        if (readings == null || JToken.DeepEquals(before[SECTION]?["readings"], readings))
        {
            return;
        }
        Task.Run(async () =>
        {
            foreach (var reading in readings)
            {
                ReadingChanged?.Invoke(this, new AccelerometerReadingChangedEventArgs(new AccelerometerReading(
                    (double?)reading["x"] ?? 0, (double?)reading["y"] ?? 0, (double?)reading["z"] ?? 0, DateTimeOffset.Now)));
                await Task.Delay((int)ReportInterval);
            }
        });
    }
}

public sealed class AccelerometerReadingChangedEventArgs
{
    internal AccelerometerReadingChangedEventArgs(AccelerometerReading reading)
    {
        Reading = reading;
    }

    public AccelerometerReading Reading { get; }
}

public sealed class AccelerometerReading
{
    internal AccelerometerReading(double accelerationX, double accelerationY, double accelerationZ, DateTimeOffset timestamp)
    {
        AccelerationX = accelerationX;
        AccelerationY = accelerationY;
        AccelerationZ = accelerationZ;
        Timestamp = timestamp;
    }

    public double AccelerationX { get; }

    public double AccelerationY { get; }

    public double AccelerationZ { get; }

    public DateTimeOffset Timestamp { get; }
}
