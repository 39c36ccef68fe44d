/*
 * Maps the server's licence state, fetched through the common configuration service, onto the
 * three base states and a localized text for the status display. GetState reads, GetBaseState
 * folds, and GetText names the text after the state.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Reports the licence state; Unknown is shown as processing until the server has checked it.
    /// </summary>
    public sealed class LicenseStateListener : StateListenerBase<ServerLicenseState>
    {
        public LicenseStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(ServerLicenseState state)
        {
            // Only Unknown counts as processing and only Succeeded as success; every other licence
            // state maps to Failed.
            switch (state)
            {
                case ServerLicenseState.Unknown:
                    return ServerBaseState.Processing;
                case ServerLicenseState.Succeeded:
                    return ServerBaseState.Succeeded;
                default:
                    return ServerBaseState.Failed;
            }
        }

        protected override IMultiLanguageText GetText()
        {
            // Key example: the state Succeeded gives ServerState.License.Succeeded.
            return TextService.UiInstance.GetText("ServerState.License." + State.ToString());
        }

        protected override ServerLicenseState GetState()
        {
            try
            {
                return this.CommonConfigurationService.GetServerLicenseState();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                // On an error the enum's default value is returned, that is, whichever member has
                // the value 0. The base state then follows from the switch above.
                return default(ServerLicenseState);
            }
        }
    }
}
