/*
 * Immutable pair of a timestamp and an acceleration value, both fixed at construction.
 */
namespace XSightService.Model
{
    class AccelerometerData
    {
        public readonly long timestamp;
        public readonly double acceleration;

        public AccelerometerData(long timestamp, double acceleration)
        {
            this.timestamp = timestamp;
            this.acceleration = acceleration;
        }
    }
}
