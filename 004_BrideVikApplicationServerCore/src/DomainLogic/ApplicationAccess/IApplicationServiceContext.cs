using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// What one application's services need from the server around them: gateway identity, the
    /// shared text service, user ids and notice of users added or removed.
    /// </summary>
    public interface IApplicationServiceContext
    {
        string AutoRegistrationPasswordOrNull { get; }

        string GatewayGuid { get; }

        SettingValue GatewayOperationModeSettingValue { get; }

        ITextService TextService { get; }

        string GetFullyQulifiedGatewayName();

        GatewayIdentityInfo GetGatewayIdentityInfo();

        int GetNextUserId();

        void UserAdded(User user);

        void UserRemoved(User user);
    }
}
