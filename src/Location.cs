/*
 * Plain holder for a place's coordinates, accuracy, city and country fields.
 */
namespace Galrotro
{
	public class Location
	{
		public double Accuracy;
		public string City;
		public string Country;
		public string CountryCode;
		public double Latitude;
		public double Longitude;
		public Location()
		{

		}
	}
}
