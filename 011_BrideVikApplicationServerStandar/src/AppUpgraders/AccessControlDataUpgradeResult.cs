/*
 * Outcome of an access control data upgrade: nothing changed, or upgraded.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    public enum AccessControlDataUpgradeResult
    {
        None,
        Upgraded
    }
}
