/*
 * License server actions; SendMessagePleaseRenewManually is 0, so an unassigned value means the
 * manual renewal message.
 */
namespace BrideVik.Web.Interfaces
{
    public enum LicenseServerActionType
    {
        SendMessagePleaseRenewManually = 0,
        SendMessageAutoRenewalTriggeredSoon = 1,
        RenewAutomatically = 2
    }
}
