/*
 * Maps the server login state, fetched through the common configuration service, onto the three
 * base states and a localized text for the status display. GetState reads, GetBaseState folds, and
 * GetText names the text after the state.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Reports the server login. A login in process counts as processing, only Succeeded as success.
    /// </summary>
    public sealed class LoginStateListener : StateListenerBase<ServerLoginState>
    {
        public LoginStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(ServerLoginState state)
        {
            // Only LoginInProcess and Succeeded are named here; every other login state maps to
            // Failed.
            switch (state)
            {
                case ServerLoginState.LoginInProcess:
                    return ServerBaseState.Processing;
                case ServerLoginState.Succeeded:
                    return ServerBaseState.Succeeded;
                default:
                    return ServerBaseState.Failed;
            }
        }

        protected override IMultiLanguageText GetText()
        {
            // Key example: the state LoginInProcess gives ServerState.Login.LoginInProcess.
            return TextService.UiInstance.GetText("ServerState.Login." + State.ToString());
        }

        protected override ServerLoginState GetState()
        {
            try
            {
                return this.CommonConfigurationService.GetServerLoginState();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                // Errors are traced and give default(ServerLoginState), the member with the value
                // 0. What the status then shows depends on how the switch above maps that member.
                return default(ServerLoginState);
            }
        }
    }
}
