using DataStore.Utils;
using XSightService.Cookers.Location;
using XSightService.LiveView.Enums;
using XSightService.LiveView.Messages;

namespace XSightService.LiveView.Utils
{
    public static class LocationUtils
    {
        /// <summary>
        /// Returns true only when both strings parse and the points are at least tolerance apart,
        /// in the units DistanceTo uses. Any unparsable input gives false.
        /// </summary>
        public static bool Compare(string locationA, string locationB, int tolerance)
        {
            bool isLocAValid = Coordinate.TryParse(locationA, out Coordinate coordA);
            if (!isLocAValid) return false;
            bool isLocBValid = Coordinate.TryParse(locationB, out Coordinate coordB);
            if (!isLocBValid) return false;

            double distance = coordA.DistanceTo(ref coordB);

            return distance >= tolerance;
        }
    }
}
