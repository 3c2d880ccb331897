/*
 * Plain data holder for an internet provider's address, host name, organization and geographic
 * details, with every field public and mutable.
 */
namespace Galrotro
{
	public class ISP
	{
		public string address;
		public string country_city;
		public string country_code;
		public string country_name;
		public string country_postal_code;
		public string country_region;
		public string country_region_code;
		public string host_name;
		public string isp_name;
		/// <summary>
		/// Latitude and longitude default to 0 until assigned.
		/// </summary>
		public double latitude;
		public double longitude;
		public string organization;
		public ISP()
		{

		}
	}
}
