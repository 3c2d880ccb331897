namespace Galrotro
{
    /// <summary>
    /// The stage the speed test is in, kept in Helper.SpeedTestStatus and read by the gauge.
    /// NOT_STARTED is 0, the value before the first assignment.
    /// </summary>
    public enum SpeedTestStage
    {
        NOT_STARTED,
        PING,
        DOWNLOAD,
        DOWNLOAD_COMPLETED,
        UPLOAD,
        COMPLETED
    }
}
