/*
 * Holds plain data types for a Wi-Fi scan and speed test: a server configuration, a result
 * envelope, a per-network record and a test-result record. WifiScanConfig is built either from
 * fixed default server URLs or from a JSON object, and in both cases ServerHost is the host part
 * of the download address. The other classes only carry public fields and have no logic.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Net.NetworkInformation;

using Dispatcher = System.Windows.Threading.Dispatcher;
using Brushes = System.Windows.Media.Brushes;

namespace Galrotro
{
    public class WifiScanConfig
    {
        public string WifiScanCode;
        public string ServerHost;
        public string ServerDownloadURL;
        public string ServerUploadURL;
        public string ServerCity;
        public string ServerCountry;
        public string ServerCountryCode;

        /// <summary>
        /// Uses one fixed default server, and sets city and country to empty strings rather than
        /// leaving them null.
        /// </summary>
        public WifiScanConfig(string wifiScanCode)
        {
            WifiScanCode = wifiScanCode;
            ServerDownloadURL = "http://uk.speedserver.example/image31.jpg?type=PC";
            ServerUploadURL = "http://uk.speedserver.example/upload.php?type=PC";
            ServerHost = "uk.speedserver.example";
            ServerCity = "";
            ServerCountry = "";
            ServerCountryCode = "";
        }

        /// <summary>
        /// Reads each field by its JSON key, and a missing key gives null. downloadUrl must be
        /// present and absolute, because the Uri constructor throws on a null or relative string.
        /// </summary>
        public WifiScanConfig(string wifiScanCode, Newtonsoft.Json.Linq.JObject jConfig)
        {
            WifiScanCode = wifiScanCode;
            ServerDownloadURL = (string)jConfig["downloadUrl"];
            ServerUploadURL = (string)jConfig["uploadUrl"];
            ServerHost = new Uri(ServerDownloadURL).Host;
            ServerCity = (string)jConfig["city"];
            ServerCountry = (string)jConfig["country"];
            ServerCountryCode = (string)jConfig["countryCode"];
        }
    }

    public class WifiScanResult
    {
        public string AppID;
        public string AppVersion;
        public string WifiScanCode;
        public string ResultJSON;
        public string UniqueID;
        public int Status;
    }

    public class ResultJSON
    {
        public WifiInfo[] wifiInfo;
        public string osType;
        public string device;
        public string deviceOS;
        public string appVersion;
    }

    public class WifiInfo
    {
        public string BSSID;
        public int RSSI;
        public string SSID;
        public int bandwidth;
        public int channel;
        public int frequency;
        public string networkAuth;
    }

    /// <summary>
    /// Single values such as signalStrength sit beside sample arrays, and nothing here ties the
    /// arrays' lengths or units together.
    /// </summary>
    public class WifiTestResult
    {
        public int[] RSSISamples;
		public int frequency;
		public double linkSpeed;
		public double[] linkSpeedSamples;
		public double[] pingToRouterSamples;
		public double[] procWifiSamples;
		public int routerLatency;
		public int[] signalLevelSamples;
		public int signalStrength;
		public double speed;
		public double transferredMb;
		public double[] wifiSamples;
    }
}
