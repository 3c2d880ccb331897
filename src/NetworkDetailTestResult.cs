/*
 * Pairs an ISP record with an array of Node entries; both start null.
 */
namespace Galrotro
{
	public class NetworkDetailTestResult
	{
		public ISP isp;
		public Node[] nodes;
		public NetworkDetailTestResult()
		{

		}
	}
}
