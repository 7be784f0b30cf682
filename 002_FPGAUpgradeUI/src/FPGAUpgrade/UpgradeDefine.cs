/*
 * Types shared by UpgradeCore and its callers: the flash to write, the kinds of progress report,
 * and the two callbacks DownloadFirmware reports through.
 */
namespace FPGAUpgrade
{
    /// <summary>
    /// The FPGA flash chip to write: the master one or the backup one.
    /// </summary>
    public enum FlashAddress
    {
        Master,
        Backup,
    }

    /// <summary>
    /// INITIAL carries the packet count, SCHEDULE the packets done, FINISH 0.
    /// </summary>
    public enum FEEDBACK_KIND
    {
        INITIAL,
        SCHEDULE,
        FINISH,
    }

    /// <summary>
    /// Called on the downloading thread.
    /// </summary>
    public delegate void ProgressFeedback(FEEDBACK_KIND kind, int value);

    /// <summary>
    /// Called on the downloading thread with one log line.
    /// </summary>
    public delegate void ProgressLog(string message);
}
