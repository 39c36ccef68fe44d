/*
 * Fills a CommunicationPartnerStates by asking the configuration services about one partner after
 * another; the async variant does this on a worker thread. The gateway operation mode, read after
 * the gateway check, decides which further partners are asked. Each single check goes through
 * Check, so one failing call only marks that partner as down. Partners that are left out stay
 * null, and the token is tested after each service check and before each end point.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// Runs the reachability check of the diagnosis tab through the configuration services: the
    /// gateway's access listener, the online service, the relay (in relay mode) and each end point
    /// of the app. Cancelling stops between the checks and gives null.
    /// </summary>
    public static class CommunicationDiagnosisHelper
    {
        public static Task<CommunicationPartnerStates> GetCommunicationPartnerStatesAsync(string appGuid, CancellationToken token)
        {
            // Passing the token to Task.Run keeps the work from starting once it is already
            // cancelled. A cancel during the run surfaces as the OperationCanceledException thrown
            // by ThrowIfCancellationRequested.
            return Task.Run(() => GetCommunicationPartnerStates(appGuid, token), token);
        }

        public static CommunicationPartnerStates GetCommunicationPartnerStates(string appGuid, CancellationToken token)
        {
            var states = new CommunicationPartnerStates();
            var common = App.CommonConfigurationService;

            states.Gateway = Check(() =>
            {
                var state = common.GetApplicationAccessListenerState();
                // Only Started counts as up, and the enum name becomes the description; for
                // example, Starting gives (false, "Starting").
                return new CommunicationPartnerState<bool>(state == ApplicationAccessListenerState.Started, state.ToString());
            });
            token.ThrowIfCancellationRequested();

            // If the mode can't be read it stays None. The online service is then still checked,
            // but the relay is not.
            var mode = GatewayOperationMode.None;
            try
            {
                mode = common.GetGatewayOperationMode();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            // In LanOnly mode the online service is not asked, so OnlineService stays null, and
            // IsSucceeded skips it.
            if (mode != GatewayOperationMode.LanOnly)
            {
                states.OnlineService = Check(() => new CommunicationPartnerState<bool>(common.IsOnlineServiceApiReachable(), null));
                token.ThrowIfCancellationRequested();
            }

            if (mode == GatewayOperationMode.Relay)
            {
                states.MessagingService = Check(() =>
                {
                    var reachability = common.GetGatewayReachabilityViaMessagingService();
                    // Only OkAlive counts as reachable, and the enum name is kept as the
                    // description.
                    return new CommunicationPartnerState<bool>(reachability == GatewayReachabilityViaMessagingServiceType.OkAlive, reachability.ToString());
                });
                token.ThrowIfCancellationRequested();
            }

            if (!string.IsNullOrEmpty(appGuid))
            {
                var application = App.ApplicationConfigurationService;
                // A null end point list is treated as empty, so no end points are added.
                foreach (var endPoint in application.GetAllEndPoints(appGuid) ?? new ConfigurationEndPoint[0])
                {
                    token.ThrowIfCancellationRequested();
                    var state = Check(() =>
                    {
                        var result = application.CheckConnection(appGuid, endPoint.Name);
                        // A null result counts as down, with a null description.
                        return new CommunicationPartnerState<bool>(result != null && result.IsSucceeded, result?.ResultText);
                    });
                    states.EndPoints.Add(new KeyValuePair<ConfigurationEndPoint, CommunicationPartnerState<bool>>(endPoint, state));
                }
            }

            return states;
        }

        /// <summary>
        /// A failing call counts as down, with the error as description.
        /// </summary>
        private static CommunicationPartnerState<bool> Check(Func<CommunicationPartnerState<bool>> check)
        {
            try
            {
                return check();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return new CommunicationPartnerState<bool>(false, ex.Message);
            }
        }
    }
}
