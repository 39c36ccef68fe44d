/*
 * Reads the server identity publisher state through the shared configuration service and turns it
 * into the common processing, succeeded or failed scale plus a localized status text.
 * StateListenerBase.Refresh calls GetState, then GetBaseState, and raises change events when
 * either result differs from the last one.
 */
using System;
using BrideVik.ApplicationServer.Configuration.Interfaces;
namespace BrideVik.ApplicationServer.UI
{
    public sealed class PublisherStateListener : StateListenerBase<ServerIdentityPublisherState>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PublisherStateListener"/> class.
        /// </summary>
        /// <param name="commonConfigurationServiceProvider">The common configuration service provider.</param>
        /// <exception cref="System.ArgumentNullException">commonConfigurationServiceProvider.</exception>
        public PublisherStateListener(ICommonConfigurationServiceProvider commonConfigurationServiceProvider) : base(commonConfigurationServiceProvider)
        {
        }

        protected override ServerBaseState GetBaseState(ServerIdentityPublisherState state)
        {
            // Publishing is the only value shown as in progress. Published and PublishNotRequired
            // count as success, and any other value is shown as failed.
            switch (state)
            {
                case ServerIdentityPublisherState.Publishing:
                    return ServerBaseState.Processing;
                case ServerIdentityPublisherState.Published:
                case ServerIdentityPublisherState.PublishNotRequired:
                    return ServerBaseState.Succeeded;
                default:
                    return ServerBaseState.Failed;
            }
        }

        protected override IMultiLanguageText GetText()
        {
            // The text id is built from the enum name, so Publishing looks up
            // "ServerState.Publishing.Publishing".
            string uiTextId = "ServerState.Publishing." + State.ToString();
            return TextService.UiInstance.GetText(uiTextId);
        }

        protected override ServerIdentityPublisherState GetState()
        {
            try
            {
                return this.CommonConfigurationService.GetServerIdentityPublisherState();
            }
            catch (Exception e)
            {
                // A failed call is traced and the enum's default value is returned, so the
                // periodic refresh keeps running. The base state shown then depends on which
                // member that default value is.
                AppTracer.WriteLine(e);
                return default(ServerIdentityPublisherState);
            }
        }
    }
}
