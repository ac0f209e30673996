/*
 * Network kinds numbered implicitly from 0, so inserting or reordering members shifts every later
 * value.
 */
namespace DataStore.Enums
{
    public enum NetworkType
    {
        MOBILE,
        WIFI,
        ETHERNET,
        Cellular,
        Wireless
    }
}
