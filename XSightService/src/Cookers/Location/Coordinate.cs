#pragma warning disable CS1591

using System.Globalization;
using Windows.Devices.Geolocation;

namespace XSightService.Cookers.Location;

/// <summary>
/// A position in decimal degrees. ToString gives "latitude,longitude" in the invariant culture,
/// which TryParse reads back.
/// </summary>
public struct Coordinate {
    private const double EARTH_RADIUS_METERS = 6371000;

    public double latitude { get; }
    public double longitude { get; }

    public Coordinate(double latitude, double longitude) {
        this.latitude = latitude;
        this.longitude = longitude;
    }

    public Coordinate(Geocoordinate c) : this(c.Point.Position.Latitude, c.Point.Position.Longitude) {
    }

    /// <summary>
    /// Accepts "latitude,longitude".
    /// </summary>
    public static bool TryParse(string text, out Coordinate coordinate) {
        coordinate = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        // There must be exactly one comma. NumberStyles.Float allows spaces around each number, so
        // "1.5, 2.5" parses.
        var parts = text.Split(',');
        if (parts.Length != 2) return false;
        if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ||
            !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)) return false;
        // Values are not range-checked, so a latitude of 200 is accepted.
        coordinate = new Coordinate(lat, lon);
        return true;
    }

    /// <summary>
    /// Great-circle (haversine) distance in meters.
    /// </summary>
    public double DistanceTo(ref Coordinate other) {
        double dLat = ToRadians(other.latitude - latitude);
        double dLon = ToRadians(other.longitude - longitude);
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                   Math.Cos(ToRadians(latitude)) * Math.Cos(ToRadians(other.latitude)) *
                   Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // One degree of latitude gives about 111,195 m, which is 6,371,000 × π / 180.
        return 2 * EARTH_RADIUS_METERS * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    private static double ToRadians(double degrees) {
        return degrees * Math.PI / 180;
    }

    public override string ToString() {
        // The "R" format round-trips each double, so TryParse restores the exact value.
        return string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R}", latitude, longitude);
    }
}
