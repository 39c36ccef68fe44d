using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using UnifiedEngineering.Tracing;
namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Reports server identity connectivity. Only Active counts as success.
    /// </summary>
    public sealed class ConnectivityStateListener : StateListenerBase<ServerIdentityConnectivityState>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectivityStateListener"/> class.
        /// </summary>
        /// <param name="commonConfigurationServiceProvider">The common configuration service provider.</param>
        /// <exception cref="System.ArgumentNullException">commonConfigurationServiceProvider.</exception>
        public ConnectivityStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(ServerIdentityConnectivityState state)
        {
            // Any value other than Active is shown as failed.
            switch (state)
            {
                case ServerIdentityConnectivityState.Active:
                    return ServerBaseState.Succeeded;
                default:
                    return ServerBaseState.Failed;
            }
        }

        protected override IMultiLanguageText GetText()
        {
            // The text id uses the enum member name, e.g. "ServerState.Connectivity.Active".
            string uiTextId = "ServerState.Connectivity." + State.ToString();
            return TextService.UiInstance.GetText(uiTextId);
        }
        protected override ServerIdentityConnectivityState GetState()
        {
            try
            {
                return this.CommonConfigurationService.GetServerIdentityConnectivityState();
            }
            catch (Exception e)
            {
                // The error is traced and the enum's zero value is returned, so the provider can
                // go on refreshing the other listeners.
                AppTracer.WriteLine(e);
                return default(ServerIdentityConnectivityState);
            }
        }
    }
}
