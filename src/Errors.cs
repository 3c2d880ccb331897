/*
 * Holds two public error description strings; both start null.
 */
namespace Galrotro
{
	public class Errors
	{
		public string agentsErrorDescription;
		public string devErrorDescription;
		public Errors()
		{

		}
	}
}
