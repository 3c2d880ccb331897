/*
 * Plain description of a network connection: address, DNS, prefix lengths, name, time zone and
 * known BSSIDs.
 */
namespace Galrotro
{
	public class Network
	{
		public string address;
		public string address_type;
		public string[] bssid_list;
		public string dns_address;
		public int mask_prefix_length;
		public string name;
		public int original_prefix_length;
		public string time_zone;
		public Network()
		{

		}
	}
}
