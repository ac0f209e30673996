using System.Linq;
using XSightService.Cookers.Location;
using XSightService.LiveView.Enums;
using System.Collections.Generic;

namespace XSightService.LiveView.Utils
{
    /// <summary>
    /// Rectangle defined by a top-left and a bottom-right corner, with coordinates held as decimal
    /// degrees.
    /// </summary>
    public class RectangularGeoFence
    {
        /// <summary>
        /// Incoming coordinates are integers scaled by one million; for example 47123456 becomes
        /// 47.123456.
        /// </summary>
        private const int FACTOR_FROM_XBR = 1000000;
        private readonly Coordinate topL;
        private readonly Coordinate botR;

        private RectangularGeoFence(Coordinate topL, Coordinate botR)
        {
            this.topL = topL;
            this.botR = botR;
        }

        private bool LatitudeBoundsCheck(double latitude)
        {
            // Accepts the latitude whichever corner holds the larger value. Both boundary values
            // count as inside.
            return (latitude >= botR.latitude && latitude <= topL.latitude)
                || (latitude <= botR.latitude && latitude >= topL.latitude);
        }

        private bool LongitudeBoundsCheck(double longitude)
        {
            // When the west edge is below the east edge, the fence does not wrap, so anything
            // outside that span is rejected.
            if (topL.longitude < botR.longitude)
            {
                if (longitude < topL.longitude || longitude > botR.longitude)
                    return false;
            }

            // When topL.longitude is greater than botR.longitude, the fence wraps: a longitude
            // passes if it is at or east of the west edge, or at or west of the east edge. For
            // example, 170 to -170 accepts 175 and -175.
            return !(longitude < topL.longitude)
                    || !(longitude > botR.longitude);
        }

        private bool Contains(Coordinate coords)
        {
            return LatitudeBoundsCheck(coords.latitude)
                && LongitudeBoundsCheck(coords.longitude);
        }

        /// <summary>
        /// Expects at least four values: the first two build the top-left corner, the next two the
        /// bottom-right. Fewer than four throws. Null returns null.
        /// </summary>
        public static RectangularGeoFence ParseFence(IList<int> coords)
        {
            if (coords == null) return null;
            var geoCoords = ProcessFromXbrCoords(coords);
            Coordinate topL = new Coordinate(geoCoords[0], geoCoords[1]);
            Coordinate botR = new Coordinate(geoCoords[2], geoCoords[3]);
            return new RectangularGeoFence(topL, botR);
        }

        private static IList<double> ProcessFromXbrCoords(IList<int> xbrCoords)
        {
            return xbrCoords.Select(x => x/(double)FACTOR_FROM_XBR).ToList();
        }

        internal static IList<int> ProcessToXbrCoords(IList<double> coords)
        {
            // The cast truncates toward zero; for example 12.3456789 becomes 12345678.
            return coords.Select(x => (int)(x*FACTOR_FROM_XBR)).ToList();
        }

        public static FenceStatus GeoFenceCheck(IList<int> topicFence, Coordinate position)
        {
            RectangularGeoFence geoFence = ParseFence(topicFence);
            // A topic without a fence is treated as inside, so it is never filtered out.
            if (geoFence == null) return FenceStatus.INSIDE;
            if (!geoFence.Contains(position))
                return FenceStatus.OUTSIDE;
            
            return FenceStatus.INSIDE;
        }

        public override string ToString()
        {
            return $"({this.topL}):({this.botR})";
        }
    }
}
