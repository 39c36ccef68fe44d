/*
 * Outcome of an end point access data upgrade, including upgrade errors.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public enum EndPointAccessDataUpgradeResult
    {
        None,
        Upgraded,
        UpgradeErrors
    }
}
