/*
 * Builds the data model for a diagram of how the client device, the gateway, the application's
 * endpoints and the online and messaging services communicate. CreateCommunicationArea creates the
 * units first, then the connections between them, then the notes, and returns all three as one
 * CommunicationArea. The gateway operation mode read from configuration decides which optional
 * units exist, which connections are added and which notes appear. Each helper reads that mode
 * with its own call. An optional states snapshot supplies the state of each unit; without it, no
 * unit carries a state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.App.Base;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public static class CommunicationAreaBuilder
    {
        /// <summary>
        /// appGuid selects the application whose endpoints are shown, and a null or empty value
        /// yields no endpoint units. states may be null.
        /// </summary>
        public static CommunicationArea CreateCommunicationArea(string appGuid, CommunicationPartnerStates states = null)
        {
            List<CommunicationUnit> units = new List<CommunicationUnit>();
            CommunicationUnit smartphone = CreateSmartphone();
            units.Add(smartphone);
            CommunicationUnit gateway;
            int port;
            // port stays 0 when no server identity data or local port is found, so the direct
            // connection would then be labelled "(0)".
            CreateGateway(states, out gateway, out port);
            units.Add(gateway);
            // The first entry is a heading unit for the application, followed by one unit per
            // configured endpoint.
            IEnumerable<CommunicationUnit> endpoints = CreateEndPoints(appGuid, states);
            units.AddRange(endpoints);
            // Null in LanOnly mode, so the unit is only added when it exists.
            CommunicationUnit onlineServices = CreateOnineServices(states);
            if (onlineServices != null)
            {
                units.Add(onlineServices);
            }
            // Null in every mode except Relay.
            CommunicationUnit messagingService = CreateMessagingService(states);
            if (messagingService != null)
            {
                units.Add(messagingService);
            }


            // All candidate connections are built up front, but only those that the mode selects
            // are added to the list below.
            List<CommunicationConnection> connections = new List<CommunicationConnection>();
            CommunicationConnection smartToMessaging = new CommunicationConnection(smartphone, messagingService, "HTTPS", "(443)", null);
            CommunicationConnection smartToEndpoint = new CommunicationConnection(smartphone, onlineServices, "HTTPS", "(443)", onlineServices?.State);
            // The port list is split across the two text arguments, and the connection takes the
            // gateway's state rather than the service's.
            CommunicationConnection serverToMessaging = new CommunicationConnection(gateway, messagingService, "TCP (9351,", "9352, 5671, 443)", gateway.State);
            CommunicationConnection serverToEndpoint = new CommunicationConnection(gateway, onlineServices, "HTTPS", "(443)", onlineServices?.State);
            CommunicationConnection smartToServer = new CommunicationConnection(smartphone, gateway, "HTTPS", "(" + port.ToString(CultureInfo.InvariantCulture) + ")");
            // MoveUpper and MoveLower make the layouter shift these lines by -15 and +15, so the
            // two LanOnly lines between the same pair of units do not overlap.
            CommunicationConnection smartToServer443 = new CommunicationConnection(smartphone, gateway, "HTTPS", "(443)", null, CommunicationConnectionType.MoveUpper);
            CommunicationConnection serverToSmart = new CommunicationConnection(gateway, smartphone, "UDP *", null, null, CommunicationConnectionType.MoveLower);

            // Skip(1) leaves out the heading unit, so the gateway links only to real endpoints,
            // each carrying that endpoint's state. When appGuid is empty the list is empty and no
            // links are added.
            foreach (var endpoint in endpoints.Skip(1))
            {
                CommunicationConnection c = new CommunicationConnection(gateway, endpoint, null, null, endpoint.State);
                connections.Add(c);
            }
            // Relay routes the device through the messaging service, LanOnly uses port 443 plus a
            // UDP line back to the device, and any other mode draws one direct link on the
            // gateway's local port.
            GatewayOperationMode mode = GetGatewayOperationMode();
            if (mode == GatewayOperationMode.Relay)
            {
                connections.Add(smartToMessaging);
                connections.Add(serverToMessaging);
            }
            else if (mode == GatewayOperationMode.LanOnly)
            {
                connections.Add(smartToServer443);
                connections.Add(serverToSmart);
            }
            else
            {
                connections.Add(smartToServer);
            }

            // The online services are reached in every mode except LanOnly, in which that unit
            // does not exist.
            if (mode != GatewayOperationMode.LanOnly)
            {
                connections.Add(smartToEndpoint);
                connections.Add(serverToEndpoint);
            }

            // Iterates over a copy so that removing items from connections does not break the
            // loop. Because each helper reads the mode separately, this drops any connection whose
            // unit was not created.
            foreach (CommunicationConnection c in connections.ToList())
            {
                if (c.From == null || c.To == null)
                {
                    connections.Remove(c);
                }
            }

            var notes = CreateNotes(states);

            return new CommunicationArea(units, connections, notes);
        }

        /// <summary>
        /// Returns the arrow note in every case, adds the UDP note only in LanOnly mode, and adds a
        /// right-aligned timestamp only when a states snapshot exists.
        /// </summary>
        private static IEnumerable<CommunicationAreaNote> CreateNotes(CommunicationPartnerStates states)
        {
            List<CommunicationAreaNote> notes = new List<CommunicationAreaNote>();
            notes.Add(new CommunicationAreaNote(TextService.GetUiText("DiagnosisPanel.ArrowNote").Text, HorizontalAlignment.Left));
            if (GetGatewayOperationMode() == GatewayOperationMode.LanOnly)
            {
                notes.Add(new CommunicationAreaNote(TextService.GetUiText("DiagnosisPanel.UdpNote").Text, HorizontalAlignment.Left));
            }
            if (states != null)
            {
                // The snapshot time is appended to the label text and formatted in the current UI
                // culture.
                notes.Add(new CommunicationAreaNote(TextService.GetUiText("DiagnosisPanel.LastUpdatedOn").Text + states.CreatedOnLocal.ToString(CultureInfo.CurrentCulture), HorizontalAlignment.Right));
            }
            return notes;
        }

        /// <summary>
        /// Endpoint states come only from states.EndPoints. When that collection is absent every
        /// endpoint has no state, and when it is present an endpoint without a matching entry shows
        /// as Error.
        /// </summary>
        private static IEnumerable<CommunicationUnit> CreateEndPoints(string appGuid, CommunicationPartnerStates states)
        {
            List<CommunicationUnit> endPoints = new List<CommunicationUnit>();
            if (string.IsNullOrEmpty(appGuid))
            {
                return endPoints;
            }
            try
            {
                // The heading's name is the formatted text with the application's unique name. If
                // no application info is found, string.Format inserts an empty string for the null
                // argument.
                CommunicationUnit appEndPoint = new CommunicationUnit(
                    string.Format(
                        TextService.GetUiText("DiagnosisPanel.EndPointsFrom").Text,
                        App.ApplicationConfigurationService.GetApplicationInfo(appGuid)?.UniqueApplicationName),
                    null,
                    new CommunicationUnitProperty[]
                    {
                    },
                    new CommunicationUnitLocation(CommunicationUnitLocationType.Far, CommunicationUnitLocationType.Middle, true, false));
                endPoints.Add(appEndPoint);
                var foundEndPoints = App.ApplicationConfigurationService.GetAllEndPoints(appGuid).ToList();
                foreach (var foundEndPoint in foundEndPoints)
                {
                    CommunicationState state = null;
                    // Matching is by endpoint name. An unnamed endpoint never matches and so falls
                    // through to the Error state below.
                    if (states?.EndPoints != null)
                    {
                        if (!string.IsNullOrEmpty(foundEndPoint.Name))
                        {
                            foreach (var endpoint in states.EndPoints)
                            {
                                // The loop does not stop at the first hit, so if several keys
                                // share the name, the last one's value wins.
                                if (endpoint.Key?.Name == foundEndPoint.Name)
                                {
                                    state = ToCommunicationState(endpoint.Value);
                                }
                            }
                        }
                        // A missing state inside a present snapshot is shown as an error rather
                        // than left blank.
                        if(state == null)
                        {
                            state = new CommunicationState(CommunicationStateType.Error, null);
                        }
                    }
                    CommunicationUnit unit = new CommunicationUnit(
                        foundEndPoint.Name,
                        foundEndPoint.PackageDescription?.Name,
                        new CommunicationUnitProperty[]
                        {
                            new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.Address").Text, foundEndPoint.Address)
                        },
                        new CommunicationUnitLocation(CommunicationUnitLocationType.Far, CommunicationUnitLocationType.Middle, true, false), state);
                    endPoints.Add(unit);
                }
            }
            catch (Exception ex)
            {
                // A failure is only traced, and the units built before it are still returned, so a
                // failed configuration read may leave just the heading unit.
                AppTracer.WriteLine(ex);
            }
            return endPoints;
        }

        /// <summary>
        /// Relay is the only mode that shows the relay unit. Its address line has an empty value,
        /// and the service URL follows as a separate property.
        /// </summary>
        private static CommunicationUnit CreateMessagingService(CommunicationPartnerStates states)
        {
            if (GetGatewayOperationMode() != GatewayOperationMode.Relay)
            {
                return null;
            }
            CommunicationState state = ToCommunicationState(states?.MessagingService);
            return new CommunicationUnit(
                TextService.GetUiText("DiagnosisPanel.MessagingService").Text,
                "Microsoft Azure ServiceBus Relay",
                new CommunicationUnitProperty[]
                {
                    new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.Address").Text,null),
                    new CommunicationUnitProperty(App.CommonConfigurationService.GetMessagingServiceUrl(), false)
                },
                new CommunicationUnitLocation(CommunicationUnitLocationType.Near, CommunicationUnitLocationType.Near, false, true), state);
        }

        /// <summary>
        /// Returns null in LanOnly mode. If reading the URL throws, the unit is still built with a
        /// null URL property.
        /// </summary>
        private static CommunicationUnit CreateOnineServices(CommunicationPartnerStates states)
        {
            if (GetGatewayOperationMode() == GatewayOperationMode.LanOnly)
            {
                return null;
            }
            string onlineServiceUrl = null;
            try
            {
                onlineServiceUrl = App.CommonConfigurationService.GetOnlineServiceApiUrl();
            }
            catch (Exception)
            {
            }
            CommunicationState state = ToCommunicationState(states?.OnlineService);
            return new CommunicationUnit(
                TextService.GetUiText("DiagnosisPanel.OnlineServices").Text,
                "Microsoft Azure",
                new CommunicationUnitProperty[]
                {
                    new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.Address").Text,null),
                    new CommunicationUnitProperty(onlineServiceUrl, false),
                    new CommunicationUnitProperty(null, " "),

                    new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.PushNotifications").Text,true),
                    new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.LicenseCheck").Text, true),
                    new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.GatewayAddressDictionary").Text, true)
                },
                new CommunicationUnitLocation(CommunicationUnitLocationType.Near, CommunicationUnitLocationType.Far, false, true), state);
        }

        /// <summary>
        /// Both out values are assigned before the try, because an exception inside it must still
        /// leave them defined for the code after it.
        /// </summary>
        private static void CreateGateway(CommunicationPartnerStates states, out CommunicationUnit gateway, out int port)
        {
            List<CommunicationUnitProperty> properties = new List<CommunicationUnitProperty>();
            port = 0;
            gateway = null;
            try
            {
                properties.Add(new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.GatewayName").Text, App.CommonConfigurationService.GetServerName()));

                ServerIdentityUpdateData serverIdentityUpdateData = ServerUiUtilities.GetServerIdentityUpdateData();
                if (serverIdentityUpdateData != null)
                {
                    if (serverIdentityUpdateData.ServerAddressInfo?.LocalPort != null)
                    {
                        port = serverIdentityUpdateData.ServerAddressInfo.LocalPort.Value;
                    }
                    // Modes that reach the outside show both the public and the local address,
                    // LanOnly and OfflineServer show only the local one, and any other mode adds
                    // nothing beyond the name.
                    switch (GetGatewayOperationMode())
                    {
                        case GatewayOperationMode.Relay:
                        case GatewayOperationMode.DirectUpnp:
                        case GatewayOperationMode.DirectManual:
                            properties.Add(new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.PublicAddress").Text, serverIdentityUpdateData.ServerAddressInfo?.PublicAddress));
                            properties.Add(new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.LocalAddress").Text, serverIdentityUpdateData.ServerAddressInfo?.LocalIpAddress));
                            break;
                        case GatewayOperationMode.LanOnly:
                        case GatewayOperationMode.OfflineServer:
                            properties.Add(new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.LocalAddress").Text, serverIdentityUpdateData.ServerAddressInfo?.LocalIpAddress));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
            // The gateway unit is always created, even after an exception, with whatever
            // properties were collected, so the caller can rely on it not being null.
            CommunicationState state = ToCommunicationState(states?.Gateway);
            gateway = new CommunicationUnit(
                TextService.GetUiText("DiagnosisPanel.Gateway").Text,
                "CalvaTec App Manager",
                properties,
                new CommunicationUnitLocation(CommunicationUnitLocationType.Middle, CommunicationUnitLocationType.Middle, false, false), state, true);
        }


        /// <summary>
        /// The device unit never receives a state, because the snapshot has no entry for it.
        /// </summary>
        private static CommunicationUnit CreateSmartphone()
        {
            return new CommunicationUnit(
                 TextService.GetUiText("DiagnosisPanel.HmiDevice").Text,
                 "CalvaTec Client",
                 new CommunicationUnitProperty[]
                 {
                    new CommunicationUnitProperty(TextService.GetUiText("DiagnosisPanel.DownloadVia").Text, false),
                    new CommunicationUnitProperty("Google Play", true),
                    new CommunicationUnitProperty("App Store", true),
                    new CommunicationUnitProperty("CalvaTec Website", true),
                 },
                 new CommunicationUnitLocation(CommunicationUnitLocationType.Near, CommunicationUnitLocationType.Middle, false, false));
        }

        /// <summary>
        /// Called by several helpers in turn, each time reading the configuration again.
        /// </summary>
        private static GatewayOperationMode GetGatewayOperationMode()
        {
            try
            {
                return App.CommonConfigurationService.GetGatewayOperationMode();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                // A failure to read the mode falls back to None, which shows only the direct
                // smartphone-to-gateway connection.
                return GatewayOperationMode.None;
            }
        }

        /// <summary>
        /// A null input gives a null state, meaning no state is shown. Otherwise true maps to Up
        /// and false to Down, and the description is kept.
        /// </summary>
        private static CommunicationState ToCommunicationState(CommunicationPartnerState<bool> state)
        {
            if(state == null)
            {
                return null;
            }
            return new CommunicationState(state.State ? CommunicationStateType.Up : CommunicationStateType.Down, state.StateDescription);
        }
    }
}
