/*
 * Outcome of a presentation data upgrade: none, upgraded, or failed.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public enum PresentationDataUpgradeResult
    {
        None,
        Upgraded,
        UpgradeError
    }
}
