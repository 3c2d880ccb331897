/*
 * Plain record of one internet speed test: speeds, transferred volumes, per-sample arrays, ping,
 * position and the test server. The constructor sets nothing, so the arrays and server start null.
 */
namespace Galrotro
{
	public class InternetTestResult
	{
		public int[] RSSISamples;
		public double accuracy;
		/// <summary>
		/// Numeric connection type sits beside a separate human-readable string, and nothing here
		/// keeps the two consistent.
		/// </summary>
		public int connectionType;
		public string connectionTypeHuman;
		public string crossTrafficStatsErrors;
		public long dateInMilis;
		public double downloadCrossTrafficSpeed;
		public double downloadCrossTrafficTransferredMb;
		public double[] downloadSamples;
		public double downloadSpeed;
		public double downloadTransferredMb;
		public double latitude;
		public int length;
		public double[] linkSpeedSamples;
		public double longitude;
		public int ping;
		public double[] pingToRouterSamples;
		public Server server;
		public string serverInfo;
		public double uploadCrossTrafficTransferredMb;
		public double[] uploadSamples;
		public double uploadSpeed;
		public double uploadTransferredMb;
		public InternetTestResult()
		{

		}
	}
}
