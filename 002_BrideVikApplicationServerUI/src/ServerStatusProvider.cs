/*
 * Combines several server health checks into one status for the UI. One listener per aspect is
 * refreshed every second on a dispatcher timer, one listener is chosen to stand for the whole, and
 * its image, text, help text and base state are exposed with change notifications. The class also
 * supplies the configuration service to those listeners: an external instance if one was given,
 * otherwise a lazily created channel that is replaced when it closes or faults. Start begins
 * polling, and Dispose stops the timer and aborts the owned channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.Admin;

namespace BrideVik.ApplicationServer.UI
{
    public sealed class ServerStatusProvider : INotifyPropertyChanged,ICommonConfigurationServiceProvider,IDisposable
    {
        /// <summary>
        /// Created by Start and null before it is called.
        /// </summary>
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Created on demand and guarded by lock(this). It is dropped and recreated when it closes
        /// or faults.
        /// </summary>
        private ICommonConfigurationService m_CommonConfigurationService;
        /// <summary>
        /// When not null, this service is returned for every request and is never closed by
        /// Dispose.
        /// </summary>
        private readonly ICommonConfigurationService m_ExternalCommonConfigurationService;
        /// <summary>
        /// List order sets the priority among listeners with the same base state in Refresh.
        /// </summary>
        private readonly List<IStateListener> m_SpecificStateListeners;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerStatusProvider" /> class.
        /// </summary>
        /// <param name="externalCommuniConfigurationService">The communi configuration service.</param>
        public ServerStatusProvider(ICommonConfigurationService externalCommuniConfigurationService)
        {
            m_ExternalCommonConfigurationService = externalCommuniConfigurationService;
            // Stays true until the first Refresh completes.
            IsInitializing = true;
            m_SpecificStateListeners = new List<IStateListener>();

            // Array order is both the list order and the tie-break priority. Connectivity comes
            // first, so it is the fallback listener.
            var knownTypes = new[]
                             {
                             typeof(ConnectivityStateListener),
                             typeof(LoginStateListener),
                             typeof(LicenseStateListener),
                             typeof(PublisherStateListener),
                             typeof(CommunicationSetupsStateListener),
                             typeof(ApplicationAccessListenerStateListener),
                             typeof(RestartRequiredStateListener)
                             };

            foreach (var listenerType in knownTypes)
            {
                // Each listener is created by reflection with this provider as its only
                // constructor argument, so every listed type needs a public constructor taking
                // ICommonConfigurationServiceProvider.
                var listener = Activator.CreateInstance(listenerType, this) as IStateListener;
                m_SpecificStateListeners.Add(listener);
            }
        }

        public ConnectivityStateListener Connectivity
        {
            get
            {
                return GetListener<ConnectivityStateListener>();
            }
        }
        public LoginStateListener Login
        {
            get { return GetListener<LoginStateListener>(); }
        }
        public PublisherStateListener Publisher
        {
            get { return GetListener<PublisherStateListener>(); }
        }
        public LicenseStateListener License
        {
            get { return GetListener<LicenseStateListener>(); }
        }

        public ApplicationAccessListenerStateListener ApplicationAccess
        {
            get { return GetListener<ApplicationAccessListenerStateListener>(); }
        }
        public CommunicationSetupsStateListener CommunicationSetups
        {
            get { return GetListener<CommunicationSetupsStateListener>(); }
        }
        public RestartRequiredStateListener RestartRequired
        {
            get { return GetListener<RestartRequiredStateListener>(); }
        }

        /// <summary>
        /// Gets the listener of the given type.
        /// </summary>
        private T GetListener<T>() where T : IStateListener
        {
            // First throws if no listener of type T is in the list. The constructor adds one of
            // each known type, so every property above finds its listener.
            return (T)m_SpecificStateListeners.First(a => a is T);
        }
        /// <summary>
        /// Gets a value indicating whether this instance is initializing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initializing; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitializing { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the server is not accessible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the server is not accessible; otherwise, <c>false</c>.
        /// </value>
        public bool IsServerNotAccessible { get; private set; }

        /// <summary>
        /// Gets the state text.
        /// </summary>
        /// <value>
        /// The state text.
        /// </value>
        public IMultiLanguageText StateText { get; private set; }

        /// <summary>
        /// Gets the help text.
        /// </summary>
        /// <value>
        /// The help text.
        /// </value>
        public IMultiLanguageText HelpText { get; private set; }

        /// <summary>
        /// Gets the state image.
        /// </summary>
        /// <value>
        /// The state image.
        /// </value>
        public BitmapImage StateImage { get; private set; }

        /// <summary>
        /// Gets the base state.
        /// </summary>
        /// <value>
        /// The base state.
        /// </value>
        public ServerBaseState BaseState { get; private set; }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // The timer is tied to the dispatcher of the thread that calls Start. It fires every
            // 1000 ms at ContextIdle priority.
            m_Timer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher);
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            m_Timer.Tick += (sender, args) => Refresh();
            m_Timer.Start();

            // Refreshes once immediately so the state is filled in without waiting for the first
            // tick.
            Refresh();
        }
        public void Dispose()
        {
            // The timer only exists if Start was called.
            if (m_Timer!=null)
            {
                m_Timer.Stop();
            }
            lock (this)
            {
                // The lock keeps disposal from interleaving with channel creation in
                // GetCommonConfigurationService. Abort then Close are attempted, and errors from
                // either are ignored.
                if (m_CommonConfigurationService is ICommunicationObject communication)
                {
                    try
                    {
                        communication.Abort();
                        communication.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        public ICommonConfigurationService GetCommonConfigurationService()
        {
            if (m_ExternalCommonConfigurationService != null)
            {
                return m_ExternalCommonConfigurationService;
            }
            lock (this)
            {
                // A closed or faulted channel cannot be reused, so it is discarded and a new one
                // is created. This lets the UI reconnect after the server comes back.
                if (m_CommonConfigurationService != null && IsCommunicationServiceFaulted())
                {
                    m_CommonConfigurationService = null;
                }
                if (m_CommonConfigurationService == null)
                {
                    m_CommonConfigurationService = App.CreateChannel<ICommonConfigurationService>();
                }
            }

            return m_CommonConfigurationService;
        }

        /// <summary>
        /// Checks whether the communication service is faulted.
        /// </summary>
        private bool IsCommunicationServiceFaulted()
        {
            // A missing channel counts as faulted. When an external service is used this field
            // stays null, so Refresh always checks the Windows service.
            if (m_CommonConfigurationService == null)
            {
                return true;
            }
            // Only WCF communication objects can fault. Any other implementation is always treated
            // as usable.
            var iCommunicationObject = m_CommonConfigurationService as ICommunicationObject;
            if (iCommunicationObject != null)
            {
                if (iCommunicationObject.State == CommunicationState.Closed ||
                    iCommunicationObject.State == CommunicationState.Faulted)
                {
                    return true;
                }
            }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Refresh()
        {
            // Old values are kept so that only properties that actually changed raise events at
            // the end.
            var oldIsServerNotAccessible = IsServerNotAccessible;
            var oldIsInitializing = IsInitializing;
            var oldImageSource = StateImage;
            var text = StateText;
            var helpText = HelpText;
            var oldBaseState = BaseState;

            bool isFaulted = false;
            // In app mode the reachability check is skipped, and the listeners decide the state
            // alone.
            if (!App.CurrentApp.IsAppMode)
            {
                // The check runs only when the server was already unreachable or the channel is
                // unusable. The server counts as unreachable if the service is not installed, or
                // is installed but not running.
                if (IsServerNotAccessible || IsCommunicationServiceFaulted())
                {
                    if (UnifiedEServiceManager.IsServiceInstalled)
                    {
                        using (var unifiedEServiceManager = new UnifiedEServiceManager())
                        {
                            if (!unifiedEServiceManager.IsServiceRunning)
                            {
                                isFaulted = true;
                            }
                        }
                    }
                    else
                    {
                        isFaulted = true;
                    }
                }
            }

            IMultiLanguageText newText = null;
            IMultiLanguageText newHelpText = null;
            BitmapImage newImageSource;
            ServerBaseState baseState;
            if (!isFaulted)
            {
                // Listeners are refreshed only when the server is reachable, since each one calls
                // the server.
                m_SpecificStateListeners.ForEach(a => a.Refresh());
                IStateListener currentListener = null;
                var applicationAccess = m_SpecificStateListeners.FirstOrDefault(a => a is ApplicationAccessListenerStateListener) as ApplicationAccessListenerStateListener;
                // An application access listener in the Starting state always wins.
                if (applicationAccess != null && applicationAccess.State == ApplicationAccessListenerState.Starting)
                {
                    currentListener = applicationAccess;
                }
                // Otherwise the first Processing listener wins, then the first Failed one, then
                // the first in the list. For example, with Publisher Processing and License
                // Failed, Publisher is shown.
                currentListener = currentListener
                    ?? m_SpecificStateListeners.FirstOrDefault(a => a.BaseState == ServerBaseState.Processing)
                    ?? m_SpecificStateListeners.FirstOrDefault(a => a.BaseState == ServerBaseState.Failed)
                    ?? m_SpecificStateListeners.First();
                // When every listener succeeded, a generic running text is shown with no help
                // text. The image comes from the first listener, which is the success image.
                if (m_SpecificStateListeners.All(a => a.IsSucceeded))
                {
                    newImageSource = currentListener.Image;
                    newText = TextService.UiInstance.GetText("ServerState.ServerIsRunning");
                    baseState = ServerBaseState.Succeeded;
                }
                else
                {
                    newImageSource = currentListener.Image;
                    newText = currentListener.Text;
                    newHelpText = currentListener.HelpText;
                    baseState = currentListener.BaseState;
                }
            }
            else
            {
                // The unreachable case uses the error image and a fixed text, and it clears the
                // help text.
                newImageSource = ServerUiUtilities.ErrorsImageSource;
                newText = TextService.UiInstance.GetText("ServerState.ServerIsNotReachable");
                baseState = ServerBaseState.Failed;
            }
            // We reached at least once the end of refresh
            IsInitializing = false;

            // All properties are assigned before any event is raised, so handlers read a
            // consistent state.
            this.StateImage = newImageSource;
            this.StateText = newText;
            this.HelpText = newHelpText;
            this.IsServerNotAccessible = isFaulted;
            this.BaseState = baseState;

            if (isFaulted != oldIsServerNotAccessible)
            {
                this.OnPropertyChanged("IsServerNotAccessible");
            }
            if (IsInitializing != oldIsInitializing)
            {
                this.OnPropertyChanged("IsInitializing");
            }
            // Images and texts are compared by reference, so a different object with the same
            // content still raises an event.
            if (newImageSource != oldImageSource)
            {
                this.OnPropertyChanged("StateImage");
            }
            if (newText != text)
            {
                this.OnPropertyChanged("StateText");
            }
            if (newHelpText != helpText)
            {
                this.OnPropertyChanged("HelpText");
            }
            if (baseState != oldBaseState)
            {
                this.OnPropertyChanged("BaseState");
            }
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local variable so that an unsubscribe between the check
            // and the call cannot cause a null call.
            var eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
