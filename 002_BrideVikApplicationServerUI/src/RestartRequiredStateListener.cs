/*
 * Turns the server's restart-required flag into a listener state. True means failed and false
 * means succeeded. The text id comes from the bool's name, for example
 * "ServerState.RestartRequired.True".
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    public sealed class RestartRequiredStateListener : StateListenerBase<bool>
    {
        public RestartRequiredStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(bool state)
        {
            return state ? ServerBaseState.Failed : ServerBaseState.Succeeded;
        }

        protected override IMultiLanguageText GetText()
        {
            string uiTextId = "ServerState.RestartRequired." + State.ToString();
            return TextService.UiInstance.GetText(uiTextId);
        }

        protected override bool GetState()
        {
            try
            {
                return this.CommonConfigurationService.IsRestartRequired();
            }
            catch (Exception e)
            {
                // On error the exception is traced and false is returned, so an unreadable state
                // shows as no restart needed.
                AppTracer.WriteLine(e);
                return false;
            }
        }
    }
}
