/*
 * Plain record of a local network test: addresses, gateway, MAC, SSID, BSSID and netmask.
 */
namespace Galrotro
{
	public class NetworkTestResult
	{
		public string address;
		public string bssid;
		public string connectivityType;
		public string dnsAddress;
		public string gatewayAddress;
		/// <summary>
		/// Connectivity flag is held as a string, not a bool.
		/// </summary>
		public string hasConnectivity;
		public string macAddress;
		public int netMask;
		public string ssid;
		public NetworkTestResult()
		{

		}
	}
}
