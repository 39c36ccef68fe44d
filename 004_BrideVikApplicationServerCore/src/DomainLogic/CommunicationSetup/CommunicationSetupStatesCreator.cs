/*
 * Builds the list of communication setup states, one CommunicationSetupState for each setup type
 * that applies to the given gateway mode. Each Create method asks CommunicationSetupUtilities
 * whether its setup is present. It maps the answer to installed flags, a numeric State and repair
 * hints. No state is kept between calls; each call queries the system afresh.
 */
using System.Collections.Generic;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup
{
    public static class CommunicationSetupStatesCreator
    {
        /// <summary>
        /// Entries appear in the fixed order certificate, namespace reservation, HTTPS binding,
        /// firewall exception, port forwarding. Each appears only if GetCommunicationSetupTypes
        /// lists it for the mode, which is passed on unchanged.
        /// </summary>
        public static List<CommunicationSetupState> GetCommunicationSetupStates(ConnectivityManager connectivityManager, GatewayOperationMode? mode, int port, string certificateGuid)
        {
            var types = CommunicationSetupUtilities.GetCommunicationSetupTypes(mode);
            var states = new List<CommunicationSetupState>();

            if (types.Contains(CommunicationSetupType.Certificate))
            {
                states.Add(CreateCertificateState(certificateGuid));
            }
            if (types.Contains(CommunicationSetupType.HttpNamespaceReservation))
            {
                states.Add(CreateHttpNamespaceReservation(port));
            }
            if (types.Contains(CommunicationSetupType.HttpsCertificateBinding))
            {
                states.Add(CreateHttpsCertificateBinding(port));
            }
            if (types.Contains(CommunicationSetupType.PortFirewallException))
            {
                states.Add(CreateFirewallException(port));
            }
            if (types.Contains(CommunicationSetupType.PortForwarding))
            {
                states.Add(CreatePortForwarding(connectivityManager, port));
            }

            return states;
        }

        private static CommunicationSetupState CreateCertificateState(string certificateGuid)
        {
            var isInstalled = CommunicationSetupUtilities.AreCertificatesIntalled(certificateGuid);
            // An installed but invalid certificate is reported as not installed and not repairable
            // automatically, with State Unknown and a description. A missing certificate stays
            // repairable.
            if (isInstalled)
            {
                if (!CommunicationSetupUtilities.AreCertificatesValid(certificateGuid))
                {
                    return new CommunicationSetupState
                    {
                        CanRepairAutomatically = false,
                        IsInstalled = false,
                        RepairDescription = "Certificate is no longer valid",
                        SetupType = CommunicationSetupType.Certificate,
                        State = (int)SetupState.Unknown
                    };
                }
            }

            // Reached both for a valid installed certificate and for a missing one; GetSetupState
            // turns the flag into Installed or NotInstalled.
            return new CommunicationSetupState
            {
                CanRepairAutomatically = true,
                IsInstalled = isInstalled,
                RepairDescription = null,
                SetupType = CommunicationSetupType.Certificate,
                State = GetSetupState(isInstalled)
            };
        }

        private static CommunicationSetupState CreateHttpNamespaceReservation(int port)
        {
            var isInstalled = CommunicationSetupUtilities.IsPortReservationInstalled();
            return new CommunicationSetupState
            {
                CanRepairAutomatically = true,
                IsInstalled = isInstalled,
                RepairDescription = null,
                SetupType = CommunicationSetupType.HttpNamespaceReservation,
                State = GetSetupState(isInstalled)
            };
        }

        private static CommunicationSetupState CreateHttpsCertificateBinding(int port)
        {
            var isInstalled = CommunicationSetupUtilities.IsHttpSslCertInstalled();
            return new CommunicationSetupState
            {
                CanRepairAutomatically = true,
                IsInstalled = isInstalled,
                RepairDescription = null,
                SetupType = CommunicationSetupType.HttpsCertificateBinding,
                State = GetSetupState(isInstalled)
            };
        }

        private static CommunicationSetupState CreateFirewallException(int port)
        {
            var isInstalled = CommunicationSetupUtilities.IsFirewallPortExceptionInstalled();
            return new CommunicationSetupState
            {
                CanRepairAutomatically = true,
                IsInstalled = isInstalled,
                RepairDescription = null,
                SetupType = CommunicationSetupType.PortFirewallException,
                State = GetSetupState(isInstalled)
            };
        }

        private static CommunicationSetupState CreatePortForwarding(ConnectivityManager connectivityManager, int port)
        {
            // Port forwarding puts its PortState, cast to int, in State instead of a SetupState
            // value, so State must be read according to SetupType. IsInstalled is true only for
            // PortState.Opened. IsInstalling reflects whether UPnP accessibility is still
            // Processing, apart from the port state.
            var state = CommunicationSetupUtilities.IsPortForwardingActive(connectivityManager, port);
            return new CommunicationSetupState
            {
                CanRepairAutomatically = true,
                IsInstalled = state == PortState.Opened,
                IsInstalling = connectivityManager.UpnpAccessibilityState == UpnpAccessibilityState.Processing,
                RepairDescription = null,
                SetupType = CommunicationSetupType.PortForwarding,
                State = (int)state
            };
        }

        /// <summary>
        /// Used by every setup type except port forwarding and an invalid certificate: true maps to
        /// SetupState.Installed and false to SetupState.NotInstalled.
        /// </summary>
        private static int GetSetupState(bool isInstalled)
        {
            return isInstalled ? (int)SetupState.Installed : (int)SetupState.NotInstalled;
        }
    }
}
