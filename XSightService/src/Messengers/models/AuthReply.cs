/*
 * Reply to the device-connect request, deserialized from JSON; CommMessenger reads status, error
 * and devInfoInserted.
 */
namespace XSightService.Messengers.models
{
    class AuthReply
    {
        public int status;
        public int error;
        public int pulseInterval;
        public int retryInterval;
        public bool devInfoInserted;
        public bool isComm2;

    }
}
