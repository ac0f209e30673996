using System;
using DataStore.Utils;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;
using XSightService.Cookers.Location;
using XSightService.LiveView.Interfaces;
namespace XSightService.LiveView.Utils
{
    /// <summary>
    /// Process-wide singleton that caches the most recent position, so monitors can read a fix
    /// without waiting on the location service.
    /// </summary>
    public class LocationMonitorApi : ILocationApi, IDisposable
    {
        private static readonly string TAG = "LocationMonitorApi";
        private static readonly object LOCK_OBJECT = new object();
        private static LocationMonitorApi locationMonitorApi;
        private static readonly object LOCK_COLLECT = new object();

        public Coordinate? lastLocation { get; set; } = null;
        private Geolocator geoLocator;
        private bool disposed = false;
        public static LocationMonitorApi instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    // A new instance is created on first use, and again after Dispose has cleared
                    // the static field.
                    return locationMonitorApi ??= new LocationMonitorApi();
                }
            }
        }

        public void Start()
        {
            // Setup runs off the caller's thread because the access request and the first position
            // fetch block on WinRT async calls.
            Task.Run(() => SetupGeolocator());
        }

        private void SetupGeolocator()
        {
            // Shares the lock with Dispose, so setup and teardown cannot interleave, and a
            // repeated Start does not attach the handlers twice.
            lock(LOCK_COLLECT)
            {
                if (geoLocator != null) 
                    return;

                geoLocator = new Geolocator();
                // MovementThreshold is in meters, so PositionChanged fires for movement of about
                // one meter or more.
                geoLocator.MovementThreshold = 1;
                if (HasAccess())
                {
                    // The first fix is fetched only when access is granted. Without access the
                    // handlers are still attached, and a later Ready status triggers the fetch.
                    SetLocationAccuracyAndFetch();
                }
                
                geoLocator.StatusChanged += OnStatusChanged;
                geoLocator.PositionChanged += OnLocationChanged;
            }
        }

        /// <summary>
        /// Blocks until the location service answers. Any failure, including denied or disabled
        /// location, comes back as null rather than an exception.
        /// </summary>
        private Geocoordinate FetchCoordinate()
        {
            try
            {
                Geoposition pos = geoLocator.GetGeopositionAsync().GetAwaiter().GetResult();

                return pos.Coordinate;
            }
            catch
            {
                return null;
            }
            
        }

        private LocationMonitorApi()
        {
        }

        private void SetLocationAccuracyAndFetch()
        {
            // An existing fix is kept, so a repeated Ready status does not trigger another
            // blocking fetch.
            if (lastLocation.HasValue) 
                return;

            // The first fix is taken at default accuracy, which usually returns faster. High
            // accuracy is set afterwards for the position updates that follow.
            geoLocator.DesiredAccuracy = PositionAccuracy.Default;
            Geocoordinate coordinate = FetchCoordinate();
            if (coordinate != null)
            {
                lastLocation = new Coordinate(coordinate);
            }

            geoLocator.DesiredAccuracy = PositionAccuracy.High;
        }

        private void OnStatusChanged(Geolocator sender, StatusChangedEventArgs args)
        {
            switch (args.Status)
            {
                case PositionStatus.Ready:
                    SetLocationAccuracyAndFetch();
                    return;
                case PositionStatus.Disabled:
                    // Clearing the cache when location is turned off makes readers report an error
                    // instead of a stale position.
                    lastLocation = null;
                    return;
            }
        }

        private void OnLocationChanged(Geolocator sender, PositionChangedEventArgs args)
        {
            lastLocation = new Coordinate(args.Position.Coordinate);
        }

        private static bool HasAccess()
        {
            GeolocationAccessStatus accessStatus = Geolocator.RequestAccessAsync().GetAwaiter().GetResult();
            return accessStatus == GeolocationAccessStatus.Allowed;
        }

        public void Stop()
        {
            Dispose();
        }

        public void Dispose()
        {
            lock(LOCK_COLLECT)
            {
                if (disposed)
                    return;

                if (geoLocator != null)
                {
                    geoLocator.StatusChanged -= OnStatusChanged;
                    geoLocator.PositionChanged -= OnLocationChanged;
                }
                disposed = true;
                lastLocation = null;
                geoLocator = null;
                // Clearing the static field lets the next access to instance build a fresh
                // locator.
                locationMonitorApi = null;
            }
        }
    }

}
