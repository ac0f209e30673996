using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using Windows.Devices.Geolocation;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Cookers.Location;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Keeps the positions the location service reports when the device moves at least prof's
/// locationThreshold meters, and takes one position at a collection when none came in the window.
/// At most prof's maxLocationReadingsPerHour readings are written in any hour; the rest are
/// dropped.
/// </summary>
public class LocationCollector : BaseCollector
{
    private const string TAG = nameof(LocationCollector);
    public const string NAME = "location_collector";
    private const int DEFAULT_LOCATION_THRESHOLD = 50;
    private const int DEFAULT_MAX_LOCATION_READING = 4;
    private const long HOUR_MILLIS = 3600000;
    private readonly List<LocationRaw> pendingRaws = new();
    private Geolocator? geolocator;
    private Coordinate? lastCoordinate;
    private bool isRunning;

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
        isRunning = true;
        // The access request blocks on the location service, so the setup runs off this thread.
        Task.Run(SetupGeolocator);
    }

    private void SetupGeolocator()
    {
        var accessStatus = Geolocator.RequestAccessAsync().GetAwaiter().GetResult();
        Log.D(TAG, "location access: " + accessStatus);
        lock (pendingRaws)
        {
            if (!isRunning || geolocator != null || accessStatus != GeolocationAccessStatus.Allowed) return;
            geolocator = new Geolocator { DesiredAccuracy = PositionAccuracy.High };
            ApplyConfig(geolocator);
            geolocator.PositionChanged += OnPositionChanged;
        }
    }

    /// <summary>
    /// The reports come no oftener than the hourly budget allows, for example every 15 minutes
    /// for 4 readings per hour.
    /// </summary>
    private static void ApplyConfig(Geolocator locator)
    {
        locator.MovementThreshold = GetLocationThreshold();
        locator.ReportInterval = (uint)(HOUR_MILLIS / GetMaxReadingsPerHour());
    }

    private static int GetLocationThreshold()
    {
        var threshold = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof")?.config?.locationThreshold
                        ?? DEFAULT_LOCATION_THRESHOLD;
        return Math.Max(threshold, 0);
    }

    private static int GetMaxReadingsPerHour()
    {
        var maxReadings = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof")?.config?.maxLocationReadingsPerHour
                          ?? DEFAULT_MAX_LOCATION_READING;
        return Math.Max(maxReadings, 1);
    }

    private void OnPositionChanged(Geolocator sender, PositionChangedEventArgs args)
    {
        lock (pendingRaws)
        {
            AddReading(args.Position.Coordinate, Util.GetCurrentTimeMillis);
        }
    }

    private void AddReading(Geocoordinate coordinate, long time)
    {
        lastCoordinate = new Coordinate(coordinate);
        pendingRaws.Add(new LocationRaw(time,
            coordinate.Timestamp.ToUnixTimeMilliseconds(),
            0,
            0,
            coordinate.PositionSource.ToString(),
            coordinate.Point.Position.Latitude,
            coordinate.Point.Position.Longitude,
            (float)coordinate.Accuracy));
    }

    public override void Collect(TimePeriod period)
    {
        Geolocator? locator;
        lock (pendingRaws)
        {
            locator = geolocator;
        }
        if (locator == null) return;
        ApplyConfig(locator);

        var hasReading = false;
        lock (pendingRaws)
        {
            hasReading = pendingRaws.Any(it => it.time > period.startTime && it.time <= period.endTime);
        }
        var fix = hasReading ? null : FetchCoordinate(locator);

        lock (pendingRaws)
        {
            // A position taken here counts only when it lies past the threshold from the last one.
            if (fix != null && IsPastThreshold(fix))
            {
                AddReading(fix, period.endTime);
            }
            WritePending(period);
        }
    }

    private bool IsPastThreshold(Geocoordinate coordinate)
    {
        if (lastCoordinate == null) return true;
        var last = lastCoordinate.Value;
        var current = new Coordinate(coordinate);
        return last.DistanceTo(ref current) >= GetLocationThreshold();
    }

    /// <summary>
    /// Null when the location service gives no position.
    /// </summary>
    private static Geocoordinate? FetchCoordinate(Geolocator locator)
    {
        try
        {
            return locator.GetGeopositionAsync().GetAwaiter().GetResult().Coordinate;
        }
        catch (Exception e)
        {
            Log.D(TAG, "no position: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Writes the kept readings up to the window's end, each stamped with the window, in time
    /// order, skipping a reading when the hour before it already holds the maximum.
    /// </summary>
    private void WritePending(TimePeriod period)
    {
        var toWrite = pendingRaws.Where(it => it.time <= period.endTime).OrderBy(it => it.time).ToList();
        if (toWrite.Count == 0) return;
        var maxReadings = GetMaxReadingsPerHour();

        using var db = new XSightDbContext();
        var writtenTimes = db.LocationRaws
            .GetByTime(toWrite[0].time - HOUR_MILLIS, period.endTime)
            .Select(it => it.time)
            .ToList();
        foreach (var raw in toWrite)
        {
            if (writtenTimes.Count(it => it > raw.time - HOUR_MILLIS && it <= raw.time) >= maxReadings) continue;
            raw.startTime = period.startTime;
            raw.endTime = period.endTime;
            db.LocationRaws.Insert(raw);
            writtenTimes.Add(raw.time);
        }
        pendingRaws.RemoveAll(it => it.time <= period.endTime);
    }

    public override void Clear(TimePeriod period)
    {
        lock (pendingRaws)
        {
            pendingRaws.RemoveAll(it => it.time > period.startTime && it.time <= period.endTime);
        }
        using var db = new XSightDbContext();
        db.LocationRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        lock (pendingRaws)
        {
            isRunning = false;
            if (geolocator != null)
            {
                geolocator.PositionChanged -= OnPositionChanged;
                geolocator = null;
            }
            // The readings kept since the last collection.
            WritePending(new TimePeriod(DbUtil.GetCollectorLastRun(), Util.GetCurrentTimeMillis));
        }
    }
}
