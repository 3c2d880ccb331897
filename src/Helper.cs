/*
 * Holds speed-test state in static members that any caller can read and write, along with small
 * types for timing samples, live speed readings and test targets. Nothing here synchronizes the
 * static members.
 */
namespace Galrotro
{
    using System;

    public static class Helper
    {
        /// <summary>
        /// False until some caller sets it.
        /// </summary>
        public static bool TestStarted = false;
        public static SpeedTestStage SpeedTestStatus;

        public static int Ping
        {
            get;
            set;
        }
        public static double DownloadSpeed
        {
            get;
            set;
        }
        public static double UploadSpeed
        {
            get;
            set;
        }
        public static int DownloadTestProgress
        {
            get;
            set;
        }
        public static int UploadTestProgress
        {
            get;
            set;
        }
    }

    public class SpeedtestData
    {
        /// <summary>
        /// Elapsed time in milliseconds, paired with the byte count in Bytes.
        /// </summary>
        public double Miliseconds { get; set; }
        public long Bytes { get; set; }

        public SpeedtestData(double miliseconds, long bytes)
        {
            Miliseconds = miliseconds;
            Bytes = bytes;
        }
    }
    public class CurrentSpeedData
    {
        /// <summary>
        /// Moment of the reading, paired with the speed and the byte count at that point.
        /// </summary>
        public DateTime DateTime { get; set; }
        public double Speed { get; set; }
        public long Bytes { get; set; }

        public CurrentSpeedData(DateTime dateTime, double speed, long bytes)
        {
            DateTime = dateTime;
            Speed = speed;
            Bytes = bytes;
        }
    }
    public class SpeedtestParameter
    {
        public string Url { get; set; }
        public int Timeout { get; set; }

        public SpeedtestParameter(string url, int timeout)
        {
            Url = url;
            Timeout = timeout;
        }
    }
}
