/*
 * Plain record of one device on the network, with names, vendor, addresses, state and optional
 * UPNP details.
 */
namespace Galrotro
{
	public class Node
	{
		public string best_category;
		public string best_name;
		public string best_type;
		public string first_seen_timestamp;
		public string host_name;
		public string[] ip_addresses;
		public string mac_address;
		public string state;
		public UPNP upnp;
		public string vendor;
		public Node()
		{

		}
	}
}
