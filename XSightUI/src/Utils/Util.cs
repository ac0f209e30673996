/*
 * Provides static helpers shared by the UI. They read BIOS identity from the registry, build paths
 * under Program Files (x86) and the user's Downloads folder, and read settings from the XSight
 * database. They also look up localized strings through one MRT Core ResourceLoader, map network
 * and delivery states to those strings, and turn app-relative paths into image sources. Each
 * database read opens and disposes its own XSightDbContext.
 */
using DataStore;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Windows.ApplicationModel.Resources;
using Windows.Networking.Connectivity;
using static XSightUI.Utils.ToastUtil;

namespace XSightUI.Utils
{
    public static class Util
    {
        public const string TAG = "Util";

        public const string NOT_AVAILABLE = "not_available";
        public const string DEBUG_NOT_AVAILABLE = "debug_not_available";
        public const string UNKNOWN = "unknown";
        public const string DEBUG_UNKNOWN = "debug_unknown";
        /// <summary>
        /// Keys of the dictionary returned by GetSystemDetails.
        /// </summary>
        public const string SYSTEM_MODEL = "SystemModel";
        public const string DEVICE_MANUFACTURER = "DeviceManufacturer";

        // MRT Core reads the app's resources.pri; the UWP loader needs a package and a view.
        private static readonly ResourceLoader resourceLoader = new ResourceLoader();

        /// <summary>
        /// Reads the manufacturer and product family from HKLM\HARDWARE\DESCRIPTION\System\BIOS.
        /// The 64-bit registry view is used so that a 32-bit process still reads the native hive.
        /// If the key is missing, regKey is null and both entries become empty strings.
        /// </summary>
        public static Dictionary<string, string> GetSystemDetails()
        {
            string registryKey = @"HARDWARE\DESCRIPTION\System\BIOS";
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey regKey = baseKey.OpenSubKey(registryKey);

            Dictionary<string, string> deviceDetails = new()
            {
                { DEVICE_MANUFACTURER, (string)regKey?.GetValue("SystemManufacturer") ?? "" },
                { SYSTEM_MODEL, (string)regKey?.GetValue("SystemFamily") ?? "" }
            };

            Log.D(TAG, "System details fetched");

            return deviceDetails;
        }

        public static string GetProgramFilePath(string path)
        {
            // Resolves the path against the 32-bit Program Files folder, e.g. "X\a.txt" gives
            // "<Program Files (x86)>\X\a.txt". Path.Combine returns a rooted path unchanged.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), path);
        }

        public static string GetDownloadsFilePath(string path)
        {
            // The Downloads folder is built by appending \Downloads\ to the profile path, e.g.
            // "f.log" gives "<profile>\Downloads\f.log".
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Downloads\", path);
        }

        // fetch the XSight config content from xsight db 
        public static string GetXSightConfig()
        {
            string configDBContent;

            // get content from database as string
            using (var dbContext = new XSightDbContext())
            {
                // With null as the fallback, a missing setting comes back as null, and the method
                // then returns it without logging.
                configDBContent = dbContext.GlobalSettingsRaws.Get(GlobalSettingsKeys.XSIGHT_CONFIGURATION, null);
            }

            if (configDBContent == null)
            {
                return null;
            }

            Log.D(TAG, "XSight config fetched");

            return configDBContent;
        }

        /// <summary>
        /// Returns corresponding resource string
        /// </summary>
        /// <param name="key">resource key</param>
        /// <returns></returns>
        public static string GetResourceString(string key) => resourceLoader.GetString(key);

        /// <summary>
        /// Order matters: the roaming flag is checked first, so a roaming cellular connection
        /// reports the roaming string rather than the plain cellular one. A connection that is
        /// neither WWAN nor WLAN, such as Ethernet, formats the connection_type_other resource with
        /// the profile name as its first argument.
        /// </summary>
        public static string GetCommConnectedStatusString()
        {
            var profile = NetworkInformation.GetInternetConnectionProfile();
            if (profile.GetConnectionCost().Roaming)
            {
                return GetResourceString("connection_type_cellular_with_roaming");
            }
            else if (profile.IsWwanConnectionProfile)
            {
                return GetResourceString("connection_type_cellular_no_roaming");
            }
            else if (profile.IsWlanConnectionProfile)
            {
                return GetResourceString("connection_type_wifi");
            }
            else
            {
                return string.Format(GetResourceString("connection_type_other"), profile.ProfileName);
            }
        }

        /// <summary>
        /// Returns corresponding resource string based on contents of deliverySource
        /// </summary>
        /// <param name="deliverySource">delivery source of the incoming batch</param>
        /// <returns></returns>
        public static string GetDeliverySourceString(string deliverySource)
        {
            string source;
            // Matching is exact and case-sensitive, so null or any other text, e.g. "wifi", falls
            // to the not-available string.
            switch (deliverySource)
            {
                case "Roaming":
                    source = GetResourceString("delivery_wifi_cellular_roaming");
                    break;
                case "Cellular":
                    source = GetResourceString("delivery_wifi_cellular");
                    break;
                case "WiFi":
                    source = GetResourceString("delivery_wifi");
                    break;
                default:
                    source = GetResourceString("delivery_not_available");
                    break;
            }

            return source;
        }

        /// <summary>
        /// Returns corresponding resource string based on contents of deliverySource
        /// </summary>
        /// <param name="deliverySource">delivery source of the incoming batch</param>
        /// <returns></returns>
        public static string GetDeliverySourceStringForDebug(string deliverySource)
        {
            string source;
            // Same mapping as GetDeliverySourceString, but with the debug_ resource keys.
            switch (deliverySource)
            {
                case "Roaming":
                    source = GetResourceString("debug_delivery_wifi_cellular_roaming");
                    break;
                case "Cellular":
                    source = GetResourceString("debug_delivery_wifi_cellular");
                    break;
                case "WiFi":
                    source = GetResourceString("debug_delivery_wifi");
                    break;
                default:
                    source = GetResourceString("debug_delivery_not_available");
                    break;
            }

            return source;
        }

        public static ImageSource GetImageSource(string imagePath)
        {
            ImageSource imageSource = null;
            // Prefixes the app scheme so the path resolves against the app's content (the exe
            // folder, as the app is unpackaged), e.g. "Images/a.png" or "/Images/a.png" becomes
            // "ms-appx:///Images/a.png".
            imagePath = "ms-appx:///" + imagePath.TrimStart('/');

            // Only the extension decides the source type: ".svg" in any letter case gets an
            // SvgImageSource, and everything else is loaded as a bitmap.
            if (Path.GetExtension(imagePath).ToLower() == ".svg")
            {
                imageSource = new Microsoft.UI.Xaml.Media.Imaging.SvgImageSource(new Uri(imagePath));
            }
            else
            {
                imageSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(imagePath));
            }

            return imageSource;
        }

        /// <summary>
        /// Null, empty or whitespace-only text is replaced by the resource string for the given
        /// key; any other text is returned untrimmed.
        /// </summary>
        public static string defaultIfEmpty(string property, string resourceString)
        {
            if (string.IsNullOrWhiteSpace(property))
            {
                return GetResourceString(resourceString);
            }
            else
            {
                return property;
            }
        }

        public static string GetLogLevel()
        {
            using var dbContext = new XSightDbContext();
            // Falls back to "Debug" when no level is stored; LogConfigurationPage parses and
            // compares this text against LogEventLevel names.
            return dbContext.GlobalSettingsRaws.Get(GlobalSettingsKeys.LOG_LEVEL, LogEventLevel.Debug.ToString());
        }
        
    }
}
