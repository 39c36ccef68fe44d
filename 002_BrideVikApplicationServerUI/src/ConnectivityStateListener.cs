using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;
namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Reports server identity connectivity. Being connected, or not needing the internet, counts as success.
    /// </summary>
    public sealed class ConnectivityStateListener : StateListenerBase<ServerConnectivityState>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectivityStateListener"/> class.
        /// </summary>
        /// <param name="commonConfigurationServiceProvider">The common configuration service provider.</param>
        /// <exception cref="System.ArgumentNullException">commonConfigurationServiceProvider.</exception>
        public ConnectivityStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(ServerConnectivityState state)
        {
            // Every other value is shown as failed.
            switch (state)
            {
                case ServerConnectivityState.ConnectedToInternet:
                case ServerConnectivityState.InternetConnectionNotRequired:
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
        protected override ServerConnectivityState GetState()
        {
            try
            {
                return this.CommonConfigurationService.GetServerConnectivityState();
            }
            catch (Exception e)
            {
                // The error is traced and the enum's zero value is returned, so the provider can
                // go on refreshing the other listeners.
                AppTracer.WriteLine(e);
                return default(ServerConnectivityState);
            }
        }
    }
}
