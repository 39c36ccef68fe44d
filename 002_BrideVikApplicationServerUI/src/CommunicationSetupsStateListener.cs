/*
 * Turns the state of the communication setups, read from the common configuration service, into a
 * base state and a localized text for the server status display. GetState reads the raw state,
 * GetBaseState folds it, and GetText picks the text by the state's name.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Reports whether the communication setups (URL reservations, certificates, firewall) stand.
    /// </summary>
    public sealed class CommunicationSetupsStateListener : StateListenerBase<CommunicationSetupsState>
    {
        public CommunicationSetupsStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(CommunicationSetupsState state)
        {
            // Only Installing counts as in progress and only Succeeded as success. Every other
            // value maps to Failed, including the fallback for a failed read.
            switch (state)
            {
                case CommunicationSetupsState.Installing:
                    return ServerBaseState.Processing;
                case CommunicationSetupsState.Succeeded:
                    return ServerBaseState.Succeeded;
                default:
                    return ServerBaseState.Failed;
            }
        }

        protected override IMultiLanguageText GetText()
        {
            // Key example: the state Installing gives ServerState.CommunicationSetups.Installing.
            return TextService.UiInstance.GetText("ServerState.CommunicationSetups." + State.ToString());
        }

        protected override CommunicationSetupsState GetState()
        {
            // Errors are traced and reported as Failed, so the status shows an error instead of
            // the exception reaching the caller.
            try
            {
                return this.CommonConfigurationService.GetCommunicationSetupsState();
            }
            catch (Exception e)
            {
                AppTracer.WriteLine(e);
                return CommunicationSetupsState.Failed;
            }
        }
    }
}
