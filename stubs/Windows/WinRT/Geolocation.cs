// Stand-in for the Windows host API (WinRT Windows.Devices.Geolocation): the location service,
// read from the "location" member of the device file.
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Foundation;

namespace Windows.Devices.Geolocation;

public enum PositionAccuracy
{
    Default = 0,
    High = 1
}

public enum PositionStatus
{
    Ready = 0,
    Initializing = 1,
    NoData = 2,
    Disabled = 3,
    NotInitialized = 4,
    NotAvailable = 5
}

public enum PositionSource
{
    Cellular = 0,
    Satellite = 1,
    WiFi = 2,
    IPAddress = 3,
    Unknown = 4
}

public enum GeolocationAccessStatus
{
    Unspecified = 0,
    Allowed = 1,
    Denied = 2
}

/// <summary>
/// "location" holds access, status, latitude, longitude, accuracy (meters) and positionSource. A
/// status change raises StatusChanged; a move of at least MovementThreshold meters raises
/// PositionChanged.
/// </summary>
public sealed class Geolocator
{
    private const string SECTION = "location";
    private const double EARTH_RADIUS_METERS = 6371000;
    private readonly object lockObject = new object();
    private Geocoordinate? lastReported;

    private TypedEventHandler<Geolocator, StatusChangedEventArgs>? statusChanged;
    private TypedEventHandler<Geolocator, PositionChangedEventArgs>? positionChanged;

    /// <summary>
    /// The locator follows the device file only while someone listens.
    /// </summary>
    public event TypedEventHandler<Geolocator, StatusChangedEventArgs> StatusChanged
    {
        add => Listen(() => statusChanged += value);
        remove => Listen(() => statusChanged -= value);
    }

    public event TypedEventHandler<Geolocator, PositionChangedEventArgs> PositionChanged
    {
        add => Listen(() => positionChanged += value);
        remove => Listen(() => positionChanged -= value);
    }

    /// <summary>
    /// Stored but never read in this stub, unlike WinRT, where ReportInterval sets the least time
    /// in milliseconds between position reports.
    /// </summary>
    public double MovementThreshold { get; set; }

    public uint ReportInterval { get; set; }

    /// <summary>
    /// Never read in this stub, unlike WinRT, where DesiredAccuracy picks which sources the service
    /// uses to find the position.
    /// </summary>
    public PositionAccuracy DesiredAccuracy { get; set; }

    public static Task<GeolocationAccessStatus> RequestAccessAsync() =>
        Task.FromResult(GetAccess(DeviceFile.Section(SECTION)));

    /// <summary>
    /// Fails as the real service does: UnauthorizedAccessException without access, and
    /// InvalidOperationException while the location service has no fix.
    /// </summary>
    public Task<Geoposition> GetGeopositionAsync()
    {
        var location = DeviceFile.Section(SECTION);
        if (GetAccess(location) != GeolocationAccessStatus.Allowed)
        {
            return Task.FromException<Geoposition>(new UnauthorizedAccessException("Access is denied."));
        }
        var coordinate = GetCoordinate(location);
        if (GetStatus(location) != PositionStatus.Ready || coordinate == null)
        {
            return Task.FromException<Geoposition>(new InvalidOperationException("The location service has no position."));
        }
        lastReported = coordinate;
        return Task.FromResult(new Geoposition(coordinate));
    }

    private void Listen(Action change)
    {
        lock (lockObject)
        {
            var wasListening = statusChanged != null || positionChanged != null;
            change();
            var isListening = statusChanged != null || positionChanged != null;
            if (isListening && !wasListening)
            {
                DeviceFile.Changed += OnDeviceFileChanged;
            }
            else if (wasListening && !isListening)
            {
                DeviceFile.Changed -= OnDeviceFileChanged;
            }
        }
    }

    private void OnDeviceFileChanged(JObject before, JObject after)
    {
        if (!DeviceFile.SectionChanged(before, after, SECTION))
        {
            return;
        }
        var status = GetStatus(after[SECTION]);
        if (status != GetStatus(before[SECTION]))
        {
            statusChanged?.Invoke(this, new StatusChangedEventArgs(status));
        }
        var coordinate = GetCoordinate(after[SECTION]);
        if (status != PositionStatus.Ready || GetAccess(after[SECTION]) != GeolocationAccessStatus.Allowed || coordinate == null)
        {
            return;
        }
        if (lastReported == null || GetDistanceMeters(lastReported, coordinate) >= MovementThreshold)
        {
            lastReported = coordinate;
            positionChanged?.Invoke(this, new PositionChangedEventArgs(new Geoposition(coordinate)));
        }
    }

    private static GeolocationAccessStatus GetAccess(JToken? location) =>
        location == null ? GeolocationAccessStatus.Unspecified
            : Enum.TryParse((string?)location["access"], true, out GeolocationAccessStatus access) ? access : GeolocationAccessStatus.Allowed;

    private static PositionStatus GetStatus(JToken? location) =>
        location == null ? PositionStatus.NotAvailable
            : Enum.TryParse((string?)location["status"], true, out PositionStatus status) ? status : PositionStatus.Ready;

    private static Geocoordinate? GetCoordinate(JToken? location)
    {
        var latitude = (double?)location?["latitude"];
        var longitude = (double?)location?["longitude"];
        if (latitude == null || longitude == null)
        {
            return null;
        }
        return new Geocoordinate(new Geopoint(new BasicGeoposition { Latitude = latitude.Value, Longitude = longitude.Value }),
            (double?)location?["accuracy"] ?? 0,
            Enum.TryParse((string?)location?["positionSource"], true, out PositionSource source) ? source : PositionSource.Unknown,
            DateTimeOffset.Now);
    }

    /// <summary>
    /// Great-circle (haversine) distance.
    /// </summary>
    private static double GetDistanceMeters(Geocoordinate fromCoordinate, Geocoordinate toCoordinate)
    {
        var from = fromCoordinate.Point.Position;
        var to = toCoordinate.Point.Position;
        var dLatitude = (to.Latitude - from.Latitude) * Math.PI / 180;
        var dLongitude = (to.Longitude - from.Longitude) * Math.PI / 180;
        var a = Math.Pow(Math.Sin(dLatitude / 2), 2) + Math.Cos(from.Latitude * Math.PI / 180) *
            Math.Cos(to.Latitude * Math.PI / 180) * Math.Pow(Math.Sin(dLongitude / 2), 2);
        return 2 * EARTH_RADIUS_METERS * Math.Asin(Math.Sqrt(a));
    }
}

public sealed class Geoposition
{
    internal Geoposition(Geocoordinate coordinate)
    {
        Coordinate = coordinate;
    }

    public Geocoordinate Coordinate { get; }
}

public sealed class Geocoordinate
{
    internal Geocoordinate(Geopoint point, double accuracy, PositionSource positionSource, DateTimeOffset timestamp)
    {
        Point = point;
        Accuracy = accuracy;
        PositionSource = positionSource;
        Timestamp = timestamp;
    }

    public Geopoint Point { get; }

    public double Accuracy { get; }

    public PositionSource PositionSource { get; }

    public DateTimeOffset Timestamp { get; }
}

public sealed class Geopoint
{
    internal Geopoint(BasicGeoposition position)
    {
        Position = position;
    }

    public BasicGeoposition Position { get; }
}

public struct BasicGeoposition
{
    public double Latitude;
    public double Longitude;
}

public sealed class StatusChangedEventArgs
{
    internal StatusChangedEventArgs(PositionStatus status)
    {
        Status = status;
    }

    public PositionStatus Status { get; }
}

public sealed class PositionChangedEventArgs
{
    internal PositionChangedEventArgs(Geoposition position)
    {
        Position = position;
    }

    public Geoposition Position { get; }
}
