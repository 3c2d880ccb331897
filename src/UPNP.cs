/*
 * Holds a UPNP device's make, model, name, service list and type list.
 */
namespace Galrotro
{
	public class UPNP
	{
		public string make;
		public string model;
		public string name;
		public string[] service_list;
		public string[] type_list;
		public UPNP()
		{

		}
	}
}
