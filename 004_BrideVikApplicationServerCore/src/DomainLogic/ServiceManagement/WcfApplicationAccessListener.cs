using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.Web.ApiClient;
using BrideVik.Web.Interfaces;
using Microsoft.ServiceBus;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Core.WcfServices;
using BrideVik.ApplicationServer.Interfaces;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ServiceManagement
{
	/// <summary>
	/// Created one time, may be started and stopped multiple times.
	/// </summary>
	public sealed class WcfApplicationAccessListener : IDisposable
	{
		// * Constructor

		public WcfApplicationAccessListener()
		{
			m_ServiceHosts = new List<ServiceHost>();

			// Fix max service points / max connections per client.
			ServicePointManager.DefaultConnectionLimit = Int32.MaxValue;
			ServicePointManager.MaxServicePoints = Int32.MaxValue;
		}

		// * Interface IDisposable

		public void Dispose()
		{
			// Close and dispose serive hosts.
			CloseServiceHosts();

			// Dispose serive hosts.
			m_ServiceHosts.Clear();
		}

		// * Methods

		/// <summary>
		/// Returns the absolute relay URL of the gateway, or null if no relay info or gateway name is available.
		/// </summary>
		public string GetMessagingServiceUrl()
		{
			if (null == m_GatewayRelayInfo || null == m_GatewayRelayInfo.RelayUri)
				return null;

			if (string.IsNullOrEmpty(m_GatewayName))
				return null;

			var uri = new Uri(m_GatewayRelayInfo.RelayUri + @"/" + m_GatewayName);
			return uri.AbsoluteUri;
		}

		/// <summary>
		/// Restart WCF communication. The active connection is first closed before the server is (re)started again.
		/// </summary>
		public void Restart(int portNumber, GatewayOperationMode gatewayOperationMode, string serverName, string protectedPassword,
			X509Certificate2 serverCertificate, bool forceRestart = true)
		{
			bool configurationChanged = false;

			// Monitor locks are reentrant, so RestartInternal can call Stop and Start, and
			// StartRelayListening can lock again, on the same thread without deadlocking. The
			// relay path runs the relay info request while this lock is held, so other callers
			// wait for it.
			lock (this)
			{
				// Stop and restart only if something has changed.
				if (portNumber != m_Port
				    || gatewayOperationMode != m_GatewayOperationMode
				    || serverName != m_FullyQualifiedGatewayName
				    || protectedPassword != m_ProtectedPassword)
				{
					configurationChanged = true;
				}

				if (configurationChanged || forceRestart)
					RestartInternal(portNumber, gatewayOperationMode, serverName, protectedPassword, serverCertificate);
			}

			// Notify listeners.
			if (null != Restarted)
				Restarted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Start application access listener in different gateway operation modes: OnPremises and Remote (=Gateway).
		/// Starts multiple Wcf services for the specific gateway operation mode. All service hosts
		/// (= individual services) are opened in this method synchronously. If an exception occurs, this method fails.
		/// </summary>
		public void Start(int portNumber, GatewayOperationMode gatewayOperationMode, string fullyQualifiedGatwayName,
				          string protectedPassword, X509Certificate2 serverCertificate2)
		{
			lock (this)
			{
				AppTracer.WriteLine("portNumber=" + portNumber + "; mode=" + gatewayOperationMode + "; gatewayName=" + fullyQualifiedGatwayName);

				// Start only if we are not yet starting.
				if (m_State != ApplicationAccessListenerState.NotStarted
				    && m_State != ApplicationAccessListenerState.RelayInActivation)
				{
					AppTracer.WriteLine("Not starting because not in NotStarted");
					return;
				}

				// Save parameters.
				m_Port = portNumber;
				m_GatewayOperationMode = gatewayOperationMode;
				m_FullyQualifiedGatewayName = fullyQualifiedGatwayName;
				m_ProtectedPassword = protectedPassword;

				// Split the name in domain and gateway name if applicable.
				string domainNamePart, gatewayNamePart;
				if (WebUtilities.GetServerNameParts(fullyQualifiedGatwayName, out domainNamePart, out gatewayNamePart))
				{
					m_GatewayName = gatewayNamePart;
					m_DomainName = domainNamePart;
				}
				else
				{
					m_GatewayName = null;
					m_DomainName = null;
				}

				// Changing to starting state.
				m_State = ApplicationAccessListenerState.Starting;

				// Start communication based on operation mode.
				if (gatewayOperationMode != GatewayOperationMode.Relay)
				{
					// Local mode requires that we have a certificate.
					if (serverCertificate2 == null)
						m_State = ApplicationAccessListenerState.PortCertificateError;

					// Create service hosts and open them.
					try
					{
						CreateServiceHosts(serverCertificate2);
						m_State = ApplicationAccessListenerState.Started;
					}
					catch (Exception)
					{
						m_State = ApplicationAccessListenerState.UnknownError;
					}
				}
				else
					// Create relay service host.
					StartRelayListening(fullyQualifiedGatwayName, protectedPassword);

				AppTracer.WriteLine("End");
			} // lock
		}

		private void StartRelayListening(string serverName, string protectedPassword)
		{
			// Check if server name is correct.
			if (string.IsNullOrEmpty(serverName))
			{
				m_State = ApplicationAccessListenerState.RelayServerNameMissing;
			}

			m_CancellationTokenSource = new CancellationTokenSource();
			// A local copy is kept so that the check before clearing the member only clears it
			// while it still refers to this source.
			var cancellationToken = m_CancellationTokenSource;

			try
			{
				AppTracer.WriteLine("Start Task");
				// Both parts are set only when GetServerNameParts succeeded. Otherwise they are
				// null and the state ends as RelayServerNameMissing.
				bool startTask = (!string.IsNullOrEmpty(m_GatewayName) && !string.IsNullOrEmpty(m_DomainName));

				// Start task to create listener.
				if (!cancellationToken.Token.IsCancellationRequested && startTask)
				{
					GatewayRelayInfo newGatewayRelayInfo = null;

					// Get relay info.
					try
					{
						// Null is returned for an empty password and for any failed request,
						// cancellation included. All of these end as RelayServerNameLoginFailed.
						newGatewayRelayInfo = GetRelayInfo(m_DomainName, m_GatewayName, protectedPassword, cancellationToken.Token);
					}
					catch (Exception ex)
					{
						AppTracer.WriteLine(ex);
					}

					// Now work with get the new relay info.
					lock (this)
					{
						// Save the new relay info.
						m_GatewayRelayInfo = newGatewayRelayInfo; // may be null
					}
						
					ApplicationAccessListenerState currentState = ApplicationAccessListenerState.UnknownError;
					ServiceHost serviceHost = null;
					var createAndOpenServiceHost = true;

					if (!cancellationToken.IsCancellationRequested)
					{
						if (null == newGatewayRelayInfo)
						{
							// Create service host:
							// If we have no relay info, the server has never been activated, so we cannot create relay service host.
							currentState = ApplicationAccessListenerState.RelayServerNameLoginFailed;
							createAndOpenServiceHost = false;
						}
						else if (string.IsNullOrEmpty(newGatewayRelayInfo.RelayUri))
						{
							// Create service host:
							// Even if relay info is available, we cannot build the URI for the currently configured gateway.
							createAndOpenServiceHost = false;
							currentState = ApplicationAccessListenerState.RelayNotSupported;
						}
						else if (string.IsNullOrEmpty(newGatewayRelayInfo.RelayKey)
						         || (newGatewayRelayInfo.Status == "Activating"))
						{
							// Create service host:
							// Might not be activated or activation is pending.
							if (newGatewayRelayInfo.Status == "Activating")
							{
								// Activation is currently pending, wait for it.
								createAndOpenServiceHost = false;
								currentState = ApplicationAccessListenerState.RelayInActivation;

								// Start restart timer.
								lock (this)
								{
									if (null == m_RelayActivationTimer)
										m_RelayActivationTimer = new Timer(TimerTask, null, 10000, 10000 /*ms*/);
								}
							}
							else
							{
								createAndOpenServiceHost = false;
								currentState = ApplicationAccessListenerState.RelayKeyMissing;
							}
						}
					}
					else
					{
						// Create service host:
						// Cancellation was requested.
						AppTracer.WriteLine("Start Task: Canceled");
					}

					// Create and open service host.
					lock (this)
					{
						if (createAndOpenServiceHost)
						{
							// This returns an opened host, or null when any step of creating or
							// opening it fails.
							serviceHost = CreateRelayServiceHost<WcfApplicationServerService>(newGatewayRelayInfo, m_GatewayName);

							// Could we successfully create and open the service host?
							if (null != serviceHost)
							{
								currentState = ApplicationAccessListenerState.Started;

								// Fire event that relay connection was activated.
								if (null != RelayActivated)
									RelayActivated(this, EventArgs.Empty);
							}
							else
							{
								// No relay host could be created.
								currentState = ApplicationAccessListenerState.RelayBusCreationFailed;
							}
						}

						// If we have a service host, set properties.
						if (!cancellationToken.IsCancellationRequested)
						{
							if (null != serviceHost)
							{
								serviceHost.UnknownMessageReceived += serviceHost_UnknownMessageReceived;
								serviceHost.Faulted += serviceHost_Faulted;

								// Save service host in a member.
								m_ServiceHosts.Add(serviceHost);
							}

							// Set operation state.
							m_State = currentState;
						}
						else
						{
							// If the host was opened after cancellation, it is closed instead of
							// kept, and the state becomes UnknownError.
							AppTracer.WriteLine("StartRelayListening canceled");

							// Listener was canceled.
							m_State = ApplicationAccessListenerState.UnknownError;

							// Free servicehost resources.
							try
							{
								if (null != serviceHost)
								{
									AppTracer.WriteLine("StartRelayListening: Closing serviceHost because of cancellation");
									serviceHost.Close();
								}
							}
							catch (Exception ex)
							{
								AppTracer.WriteLine(ex);
							}
						}

						// Dispose and cleanup member.
						cancellationToken.Dispose();
						// A Stop that ran in between may already have replaced or cleared the
						// member.
						if (cancellationToken == m_CancellationTokenSource)
							m_CancellationTokenSource = null;
					} // lock

					AppTracer.WriteLine("Task finished with " + m_State.ToString());
				} // if
				else if (!startTask)
					m_State = ApplicationAccessListenerState.RelayServerNameMissing;

			} // try
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
			}
		}

		private void TimerTask(object state)
		{
			lock (this)
			{
				// Stop disposes the timer and sets it to null, so a callback that races with Stop
				// finds null here and requests no restart.
				if (null == m_RelayActivationTimer)
					return;
				if (null != m_RelayActivationTimer)
				{
					m_RelayActivationTimer.Dispose();
					m_RelayActivationTimer = null;
				}
			} // lock

			// The restart is requested only if activation is still pending and relay mode is still
			// configured when the timer fires.
			if (m_State == ApplicationAccessListenerState.RelayInActivation)
			{
                if (m_GatewayOperationMode != GatewayOperationMode.Relay)
					return;
				if (null == ForceRestartRequested)
					return;
				ForceRestartRequested(this, EventArgs.Empty);
			}
		}

		private static GatewayRelayInfo GetRelayInfo(string domainName, string gatewayName, string protectedPassword, CancellationToken cancellationToken)
		{
			using (var asyncHelper = new AwaitWithoutSynchronizationContextHelper())
			{
				// The password is kept protected and is unprotected only for this request.
				var unprotectedPassword = SystemUtilities.GetUnprotectedText(protectedPassword, false);
				if (String.IsNullOrEmpty(unprotectedPassword))
					return null;

				using (var client = new GatewayServiceClient(SettingsWebServiceContext.Create()))
				{
					var request = new GetGatewayRelayInfoRequest()
					{
						DomainName = domainName,
						GatewayName = gatewayName,
						Password = unprotectedPassword
					};

					try
					{
						var task = client.GetRelayInfoAsync(request, cancellationToken);
						asyncHelper.Await(task);
						return task.Result;
					}
					catch (Exception)
					{
						// Every exception becomes null, so callers cannot tell a rejected login
						// from an unreachable service.
						return null;
					}
				}
			}
		}

		/// <summary>
		/// Stop application access listener. Stops all individual services. Exceptions
		/// during the stop procedure are traced.
		/// </summary>
		public void Stop()
		{
			AppTracer.WriteLine("Begin");
			try
			{
				// This check runs without the lock. RestartInternal sets Starting before calling
				// Stop so that this early return is skipped and the hosts are really closed.
				if (m_State == ApplicationAccessListenerState.NotStarted)
					return;

				lock (this)
				{
					if (m_CancellationTokenSource != null)
					{
						SharedUtilities.CancelCatchExceptions(m_CancellationTokenSource);
						m_CancellationTokenSource = null;
					}

					if (m_ServiceHosts.Count > 0)
						CloseServiceHosts();

					if (null != m_RelayActivationTimer)
					{
						m_RelayActivationTimer.Dispose();
						m_RelayActivationTimer = null;
					}

					// Clear relay info.
					m_GatewayRelayInfo = null;

					// Set new operation state.
					m_State = ApplicationAccessListenerState.NotStarted;
				} // lock

			} // try
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
			} // catch 
			finally
			{
				AppTracer.WriteLine("End");
			}
		}

		// Event raised when relay service host could successfully opened.
		public event EventHandler RelayActivated;

		// Event raised when a restart of the listener is requested.
		public event EventHandler ForceRestartRequested;

		// Event raised when the listener was restarted.
		public event EventHandler Restarted;

		public bool IsRunning
		{
			get { return (m_State != ApplicationAccessListenerState.NotStarted); }
		}

		// Current operation state.
		public ApplicationAccessListenerState State
		{
			get { return m_State; }
		}

		// Current operation state.
		public ApplicationAccessListenerState DisplayState
		{
			get
			{
				// In this special case we display the ActivationPending state instead of the Starting state.
				// This is necessary because we recreate WCF server with force restart and the gateway queue is shortly empty. 
				// Then the client screen quits and shows server list instead of "connected".
				if (m_IsInActivationRelayRestarting)
					return ApplicationAccessListenerState.RelayInActivation;
				else
					return m_State;
			}
		}

		/// <summary>
		/// Create multiple service hosts for different Wcf service types. All services use the same
		/// port number and a different name with a different Uri. They are fixed because
		/// we are using RESTful communication.
		/// </summary>
		private void CreateServiceHosts(X509Certificate2 serverCertificate2)
		{
			m_ActiveCertificate = serverCertificate2;

			// Create service for registration service.
			AddServiceHost<WcfRegistrationService>(typeof(IRegistrationService), m_Port);

			// Create service for browsing endpoint access.
			AddServiceHost<WcfEndPointAccessService>(typeof(IEndPointAccessService), m_Port);

			// Create service for presentation service.
			AddServiceHost<WcfPresentationService>(typeof(IPresentationService), m_Port);

			// Create service for notification service.
			AddServiceHost<WcfNotificationService>(typeof(INotificationService), m_Port);

			// Create service for recipe service.
			AddServiceHost<WcfRecipeService>(typeof(IRecipeService), m_Port);

			// Create service for application installation service.
			AddServiceHost<WcfApplicationInstallerService>(typeof(IApplicationInstallerService), m_Port);
		}

		/// <summary>
		/// Add a Wcf service host.
		/// </summary>
		private void AddServiceHost<T>(Type contractType, int portNumber, bool isSecured = true) where T: class,new()
		{
			AppTracer.WriteLine("Creating servicehost for " + contractType.Name + "...");

			string machineName = Environment.MachineName;

			string protocol = "https";
			if (!isSecured)
				protocol = "http";

			string baseUri = protocol + "://" + machineName + ":" + portNumber.ToString(CultureInfo.InvariantCulture);

			// Build the base Uri.
			string baseUriWithContract = baseUri + "/" + contractType.Name;

			string relativeRestPath = "";

			// Create service host using the Wcf web host.
			var serviceHost = new WebServiceHost(typeof(T), new Uri(baseUriWithContract));

			// Client does not need to trust our self-signed certificates.
			if (isSecured)
			{
				serviceHost.Credentials.ServiceCertificate.Certificate = m_ActiveCertificate;
			}

			// The security mode is given at construction: Mono picks the http or https transport there.
			var webHttpBinding = new WebHttpBinding(isSecured ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None);
			if (isSecured)
				webHttpBinding.Security.Mode = WebHttpSecurityMode.Transport;
			webHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

			// Support for large data transmission.
			// According to the WCF documentation MSDN
			// (http://msdn.microsoft.com/en-us/library/system.servicemodel.httptransportbindingelement.maxbufferpoolsize.aspx)
			// the following properties should not have the max. values because this may have negative impact on performance:
			// webHttpBinding.MaxBufferSize
			// webHttpBinding.MaxBufferPoolSize
			// webHttpBinding.MaxReceivedMessageSize
			// webHttpBinding.ReaderQuotas.MaxStringContentLength
			// webHttpBinding.ReaderQuotas.MaxArrayLength
			// They are set to allow the transfer of so called huge data streams
			// which may occur when transmitting icon libraries.
			//
			webHttpBinding.MaxBufferSize = Int32.MaxValue;
			webHttpBinding.MaxBufferPoolSize = Int32.MaxValue;
			webHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
			webHttpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
			webHttpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

			// Add service endpoint.
			serviceHost.AddServiceEndpoint(contractType, webHttpBinding, relativeRestPath);

			// Add service behavior.
			var serviceMetadataBehavior = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
			if (serviceMetadataBehavior == null)
			{
				serviceMetadataBehavior = new ServiceMetadataBehavior();
			}

			if (isSecured)
			{
				serviceMetadataBehavior.HttpsGetEnabled = true;
				// The metadata address is the same as the service base address.
				serviceMetadataBehavior.HttpsGetUrl = new Uri(baseUriWithContract + relativeRestPath);
			}
			else
			{
				serviceMetadataBehavior.HttpGetEnabled = true;
				serviceMetadataBehavior.HttpGetUrl = new Uri(baseUriWithContract + relativeRestPath);
			}

			serviceHost.Description.Behaviors.Add(serviceMetadataBehavior);
			AppTracer.WriteLine("Endpoint " + contractType.Name + " added on base address " + baseUriWithContract);

			if (serviceHost.Description.Behaviors.Contains(typeof(ServiceDebugBehavior)))
			{
				var behavior = serviceHost.Description.Behaviors[typeof(ServiceDebugBehavior)] as ServiceDebugBehavior;
				// Exception details are not sent to clients in faults, and no help page is served.
				behavior.IncludeExceptionDetailInFaults = false;
				behavior.HttpHelpPageEnabled = false;
			}
			else
			{
				var debugBehavior = new ServiceDebugBehavior();
				debugBehavior.IncludeExceptionDetailInFaults = false;
				debugBehavior.HttpHelpPageEnabled = false;
				serviceHost.Description.Behaviors.Add(debugBehavior);
			}

			serviceHost.Description.Behaviors.Add(new DetailedWebFaultErrorHandler());

			// Open the service host in blocking mode.
			serviceHost.Open();

			// Handlers are attached only after Open succeeds, so a failure while opening raises no
			// ForceRestartRequested.
			serviceHost.UnknownMessageReceived += serviceHost_UnknownMessageReceived;
			serviceHost.Faulted += serviceHost_Faulted;

			// Save service host.
			m_ServiceHosts.Add(serviceHost);
		}

		/// <summary>
		/// Create a service host for the relay.
		/// </summary>
		private static ServiceHost CreateRelayServiceHost<T>(GatewayRelayInfo gatewayRelayInfo, string gatewayName) where T: class,new()
		{
			AppTracer.WriteLine("Start");

			if (null == gatewayRelayInfo)
				return null;

			if (string.IsNullOrEmpty(gatewayName))
				return null;
            
			try
			{
				var uri = new Uri(gatewayRelayInfo.RelayUri + @"/" + gatewayName);
				// Bind it to the azure gateway uri
				// Normal service bus queues use:
				// EventsQueueEventBinding qEventBinding = new EventsQueueEventBinding();
				// instead of webhttp relayinfo, however for moving activation from the background to the foreground I converted the code to use it.
				var webHttpRelayBinding = new WebHttpRelayBinding();

				// TimeSpan(days, hours, minutes, seconds): closing and opening are limited to 30
				// s, sending and receiving to 10 min.
				webHttpRelayBinding.CloseTimeout = new System.TimeSpan(0, 0, 0, 30);
				webHttpRelayBinding.OpenTimeout = new System.TimeSpan(0, 0, 0, 30);
				webHttpRelayBinding.SendTimeout = new System.TimeSpan(0, 0, 10, 0);
				webHttpRelayBinding.ReceiveTimeout = new System.TimeSpan(0, 0, 10, 0);
				// Clients reach the relay endpoint without a relay token. Only this listener
				// authenticates, with the shared access signature below.
				webHttpRelayBinding.Security.RelayClientAuthenticationType = RelayClientAuthenticationType.None;

				// Support for huge data streams
				webHttpRelayBinding.MaxReceivedMessageSize = Int32.MaxValue;
				webHttpRelayBinding.MaxBufferSize = Int32.MaxValue;
				webHttpRelayBinding.MaxBufferPoolSize = Int32.MaxValue;
				webHttpRelayBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
				webHttpRelayBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

				var relayServiceHost = new WebServiceHost(typeof(T), uri);

				var endpoint = relayServiceHost.AddServiceEndpoint(typeof(IApplicationServerService), webHttpRelayBinding, uri);
				var sbTep = new TransportClientEndpointBehavior();
				// RelayKey must belong to the access rule named here, or opening the host fails
				// and null is returned.
				sbTep.TokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider("RootManageSharedAccessKey", gatewayRelayInfo.RelayKey);
				endpoint.Behaviors.Add(sbTep);

				// TimeSpan(hours, minutes, seconds), which is 30 s.
				relayServiceHost.OpenTimeout = new System.TimeSpan(0, 0, 30);
				relayServiceHost.Open();

				return relayServiceHost;
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return null;
			}
			finally
			{
				AppTracer.WriteLine("End");
			}
		}

		/// <summary>
		/// Event handler for Service Host which faulted.
		/// Better: Use the other overload for faulted event with exception object.
		/// ApplicationServerExceptions.WcfFaultException => WcfServiceHostFaulted
		/// </summary>
		private void serviceHost_Faulted(object sender, EventArgs e)
		{
            AppTracer.WriteLine("Service host faulted");
            // A faulted host does not recover on its own. Subscribers get a restart request.
            ForceRestartRequested?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Event handler for Service Host when unknown message received.
		/// </summary>
		private void serviceHost_UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
		{
			AppTracer.WriteLine("Unknown message received");
		}

		/// <summary>
		/// Close the service hosts and thus stop the WCF server.
		/// </summary>
		private void CloseServiceHosts()
		{
            var start = SharedUtilities.GetTickCount64();

            if (m_ServiceHosts != null)
			{
				foreach (ServiceHost serviceHost in m_ServiceHosts)
				{
					try
					{
						// Close and Dispose are each guarded separately, so one failing host does
						// not keep the others open.
						serviceHost.Close();
					}
					catch (Exception)
					{ }

					try
					{
						((IDisposable)serviceHost).Dispose();
					}
					catch (Exception)
					{ }
				}

				m_ServiceHosts.Clear();
			} // if

			// Set state.
			m_State = ApplicationAccessListenerState.NotStarted;

			// This disposes the X509Certificate2 instance that was passed to Start, so that
			// instance is not usable after the hosts are closed.
			if (null != m_ActiveCertificate)
				m_ActiveCertificate.Dispose();
		}

		/// <summary>
		/// Restart WCF communication including the listener and servicehosts.
		/// </summary>
		private void RestartInternal(int portNumber, GatewayOperationMode gatewayOperationMode, string serverName, string protectedPassword,
			X509Certificate2 serverCertificate)
		{
			lock (this)
			{
				// IsRunning is true for every state except NotStarted, error states included, so a
				// failed listener is restarted too. A listener that was never started is not
				// started here.
				if (IsRunning)
				{
					AppTracer.WriteLine("Start");

					// Indicates whether we are in activation relay restarting mode.
					bool newIsInActivationRelayRestarting = ((DisplayState == ApplicationAccessListenerState.RelayInActivation)
					                                         && (gatewayOperationMode == GatewayOperationMode.Relay));

					// This is set before m_State becomes Starting, so DisplayState keeps reporting
					// RelayInActivation for the whole Stop/Start cycle instead of Starting or
					// NotStarted.
					m_IsInActivationRelayRestarting = newIsInActivationRelayRestarting;

					// While the service host stops and restarts it is accessing a stopped state.
					m_State = ApplicationAccessListenerState.Starting;

					try
					{
						// Stop leaves the state at NotStarted. Start needs that state (or
						// RelayInActivation), otherwise it returns without doing anything.
						Stop();
					}
					catch (Exception ex)
					{
						AppTracer.WriteLine(ex);
					}

					try
					{
						Start(portNumber, gatewayOperationMode, serverName, protectedPassword, serverCertificate);
					}
					catch (Exception ex)
					{
						AppTracer.WriteLine(ex);
					}
					finally
					{
						AppTracer.WriteLine("End");
					}

					// While the service host stops and restarts it is accessing a stopped state.
					// Note that this DisplayState may not be accessed by the method Start.
					// Otherwise on-premisses communication is broken. Somewhere DisplayState must be reset.
					// In case connection is re-established faster than checking every second not-yet-connected state
					// we display the not-connected state (-> Connecting...) instead of the connected state.
					// But: This state is not sufficient in this special case. See property DisplayState.
					m_IsInActivationRelayRestarting = false;
				}
			} // lock
		}

		// Port number the communication channel should use.
		private volatile int m_Port;

		// Mode of gateway operation.
		private volatile GatewayOperationMode m_GatewayOperationMode;

		// FullyQualified gateway name e.g. www.google.com:443
		private volatile string m_FullyQualifiedGatewayName;

		// Name of the gateway e.g. www.google.com
		private volatile string m_GatewayName;

		// Domain name of the gateway e.g. www.google.com
		private volatile string m_DomainName;

		// Gateway password -> needed in case of restart and cert exchange
		private volatile string m_ProtectedPassword;

		// Current operation state.
		private volatile ApplicationAccessListenerState m_State;

		// Wcf service hosts.
		private readonly List<ServiceHost> m_ServiceHosts;

		// Cancellation token to interrupt starter task.
		private CancellationTokenSource m_CancellationTokenSource;

		// Timer for relay activation
		private Timer m_RelayActivationTimer;

		// Gateway relay info created at start of listener.
		private volatile GatewayRelayInfo m_GatewayRelayInfo;

		// Indicates wether we are currently restarting in activation relay restarting mode. See DisplayState.
		private volatile bool m_IsInActivationRelayRestarting;

		// Certificate used by the secured service hosts.
		private volatile X509Certificate2 m_ActiveCertificate;
	}
}
