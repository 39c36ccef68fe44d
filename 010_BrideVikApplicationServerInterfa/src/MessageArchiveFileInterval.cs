/*
 * How message archive files are split: continuous, daily, weekly, monthly, yearly.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum MessageArchiveFileInterval
    {
        Continuous,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
