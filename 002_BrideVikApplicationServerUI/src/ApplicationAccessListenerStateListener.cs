/*
 * Maps the state of the application access listener, read from the common configuration service,
 * onto the three base states and a localized text. GetState fetches the raw state, GetBaseState
 * folds it into Processing, Succeeded or Failed, and GetText looks up a text whose key ends in the
 * state's enum name.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Reports the listener through which operator devices reach the apps.
    /// </summary>
    public sealed class ApplicationAccessListenerStateListener : StateListenerBase<ApplicationAccessListenerState>
    {
        public ApplicationAccessListenerStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(ApplicationAccessListenerState state)
        {
            // NotStarted, Starting and RelayInActivation count as still on the way. Any value not
            // listed maps to Failed, UnknownError included.
            switch (state)
            {
                case ApplicationAccessListenerState.NotStarted:
                case ApplicationAccessListenerState.Starting:
                case ApplicationAccessListenerState.RelayInActivation:
                    return ServerBaseState.Processing;
                case ApplicationAccessListenerState.Started:
                    return ServerBaseState.Succeeded;
                default:
                    return ServerBaseState.Failed;
            }
        }

        protected override IMultiLanguageText GetText()
        {
            // Key example: the state Started gives ServerState.ApplicationAccess.Started.
            return TextService.UiInstance.GetText("ServerState.ApplicationAccess." + State.ToString());
        }

        protected override ApplicationAccessListenerState GetState()
        {
            // A failing service call is traced and reported as UnknownError, which GetBaseState
            // maps to Failed, instead of the exception reaching the caller.
            try
            {
                return this.CommonConfigurationService.GetApplicationAccessListenerState();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return ApplicationAccessListenerState.UnknownError;
            }
        }
    }
}
