/*
 * Data holder pairing a package id with a boolean send flag.
 */
namespace XSightService.Messengers.models
{
    public class AppException
    {
        public string packageId { get; set; }
        public bool send { get; set; }
    }

}
