using DataStore.CollectorRaws;
using DataStore.Utils;
using Windows.Devices.Sensors;
using XSightService.Model;

namespace XSightService.Utils.DeviceDropUtils
{
    /// <summary>
    /// Process-wide singleton that watches the default accelerometer for a near free-fall reading
    /// and raises DeviceDropReceiver once a short run of follow-up readings has been collected.
    /// </summary>
    public sealed class DeviceDropReportReceiver : IDisposable
    {
        private const string TAG = "DeviceDropReportReceiver";
        /// <summary>
        /// Windows reports acceleration in g, so scaling by standard gravity gives m/s²; for
        /// example, a total of 1 g becomes 9.80665.
        /// </summary>
        private const double GRAVITY = 9.80665;
        private Accelerometer? accelerometer;
        private static readonly object LOCK_OBJECT = new object();
        private static DeviceDropReportReceiver? deviceDropReportReceiver;
        public event EventHandler<DeviceDropRaw>? DeviceDropReceiver;
        private const int TOTAL_FALL_DURATION = 1000;
        private const int NO_OF_CHECKS_PER_FALL = 10;
        private const int DEVICE_DROP_INTERVAL = 100;
        public static DeviceDropReportReceiver instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (deviceDropReportReceiver == null)
                    {
                        deviceDropReportReceiver = new DeviceDropReportReceiver();
                    }
                    return deviceDropReportReceiver;
                }
            }
        }
        readonly List<AccelerometerData> dropReadings = new List<AccelerometerData>();
        private DeviceDropReportReceiver()
        {
            ReInit();
        }

        /// <summary>
        /// Does nothing while a sensor is held. If the device has no standard accelerometer, the
        /// field stays null and a later call tries again.
        /// </summary>
        public void ReInit()
        {
            if (accelerometer != null)
            {
                return;
            }
            accelerometer = GetAccelerometer();

            if (accelerometer == null)
            {
                return;
            }
            Log.D(TAG, "device has accelerometer installed: " +
                $"{Accelerometer.GetDefault().ReadingType} " +
                $"with Minimum Report Interval: {accelerometer.MinimumReportInterval}");
            // The interval is never set below what the sensor supports. At 100 ms, the ten
            // follow-up readings cover about one second.
            accelerometer.ReportInterval = Math.Max(DEVICE_DROP_INTERVAL, accelerometer.MinimumReportInterval);
            accelerometer.ReadingChanged += AccelerometerReadingChanged;
        }

        public void StartReceiver(EventHandler<DeviceDropRaw> deviceDropHandler)
        {
            this.DeviceDropReceiver += deviceDropHandler;
        }

        /// <summary>
        /// An empty list means idle. A reading under the threshold starts a capture. Up to ten more
        /// readings are appended, so the list holds at most eleven. The next reading, or any null
        /// one, raises the event with the first reading's timestamp and resets to idle.
        /// </summary>
        private void AccelerometerReadingChanged(Accelerometer sender, AccelerometerReadingChangedEventArgs args)
        {
            var readingData = GetAcceleration(args.Reading);
            if (dropReadings.Count > 0)
            {
                if (readingData != null && dropReadings.Count < NO_OF_CHECKS_PER_FALL + 1)
                {
                    dropReadings.Add(readingData);
                }
                else
                {
                    // post msg
                    this.DeviceDropReceiver?.Invoke(null, new DeviceDropRaw(dropReadings[0].timestamp));
                    dropReadings.Clear();
                }
            }
            else if (readingData != null && IsDropThresholdCrossed(readingData.acceleration))
            {
                dropReadings.Add(readingData);
            }
        }

        private static Accelerometer? GetAccelerometer()
        {
            return Accelerometer.GetDefault(AccelerometerReadingType.Standard);
        }

        private static AccelerometerData? GetAcceleration(AccelerometerReading? reading)
        {
            if (reading == null)
            {
                return null;
            }
            double netAcceleration = Math.Sqrt(reading.AccelerationX * reading.AccelerationX +
                reading.AccelerationY * reading.AccelerationY +
                reading.AccelerationZ * reading.AccelerationZ) * GRAVITY;
            return new AccelerometerData(reading.Timestamp.ToUnixTimeMilliseconds(), netAcceleration);
        }

        /// <summary>
        /// Net acceleration below 1.5 m/s² (about 0.15 g) counts as falling. A reading of exactly 0
        /// never starts a capture.
        /// </summary>
        private static bool IsDropThresholdCrossed(double acceleration)
        {
            return acceleration < 1.5 && acceleration != 0;
        }

        public void StopReceiver(EventHandler<DeviceDropRaw> deviceDropHandler)
        {
            this.DeviceDropReceiver -= deviceDropHandler;
        }

        /// <summary>
        /// Setting ReportInterval to 0 returns the sensor to its default interval. Clearing the
        /// field lets ReInit acquire the sensor again.
        /// </summary>
        public void Dispose()
        {
            if (accelerometer == null)
            {
                return;
            }
            accelerometer.ReadingChanged -= AccelerometerReadingChanged;
            accelerometer.ReportInterval = 0;
            accelerometer = null;
            GC.SuppressFinalize(this);
        }
    }
}
