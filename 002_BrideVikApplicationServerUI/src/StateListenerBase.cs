using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using BrideVik.ApplicationServer.Configuration.Interfaces;
namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Base class for one status aspect. It polls a value via GetState, maps it to a base state and
    /// raises change events only for what changed. T is a struct, so old and new values compare
    /// with Equals without null checks.
    /// </summary>
    public abstract class StateListenerBase<T> : INotifyPropertyChanged,IStateListener where T:struct
    {
        /// <summary>
        /// Marked volatile so that reads from other threads see the latest base state without a
        /// lock.
        /// </summary>
        private volatile ServerBaseState m_BaseState;
        private T m_State;
        private readonly ICommonConfigurationServiceProvider m_CommonConfigurationServiceProvider;
        protected abstract IMultiLanguageText GetText();
        protected abstract T GetState();
        protected abstract ServerBaseState GetBaseState(T state);
        /// <summary>
        /// Initializes a new instance of the <see cref="StateListenerBase{T}"/> class.
        /// </summary>
        /// <param name="commonConfigurationServiceProvider">The common configuration service provider.</param>
        /// <exception cref="System.ArgumentNullException">commonConfigurationServiceProvider.</exception>
        protected StateListenerBase(ICommonConfigurationServiceProvider commonConfigurationServiceProvider)
        {
            if (commonConfigurationServiceProvider == null)
            {
                throw new ArgumentNullException("commonConfigurationServiceProvider");
            }
            m_CommonConfigurationServiceProvider = commonConfigurationServiceProvider;
            // The listener starts as Failed until the first Refresh. It therefore neither counts
            // as succeeded nor shows the okay image before the first poll.
            m_BaseState = ServerBaseState.Failed;
        }

        /// <summary>
        /// Gets the common configuration service.
        /// </summary>
        /// <value>
        /// The common configuration service.
        /// </value>
        protected ICommonConfigurationService CommonConfigurationService
        {
            get
            {
                // The provider is asked on every access because it may return a new channel after
                // a fault, so the result must not be cached.
                return m_CommonConfigurationServiceProvider.GetCommonConfigurationService();
            }
        }
        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public IMultiLanguageText Text
        {
            get
            {
                // Text is computed on every read, not stored, so it always follows the current
                // State.
                return this.GetText();
            }
        }
        /// <summary>
        /// Gets the help text.
        /// </summary>
        /// <value>
        /// The help text.
        /// </value>
        public IMultiLanguageText HelpText
        {
            get
            {
                return this.GetHelpText();
            }
        }
        public virtual void Refresh()
        {
            // A refresh slower than 500 ms is traced, for example a slow service call. The new
            // state is still applied.
            var start = SharedUtilities.GetTickCount64();
            var newState = GetState();
            var newBaseState = GetBaseState(newState);
            this.SetState(newBaseState, newState);
            var took = SharedUtilities.GetTickCount64() - start;
            if (took>500)
            {
                AppTracer.WriteLine("StateListenerBase.Refresh took longer than expected: " + took + " ms in " + GetType().Name);
            }
        }
        protected virtual IMultiLanguageText GetHelpText()
        {
            return null;
        }
        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public BitmapImage Image
        {
            get
            {
                // Processing yields no image, so nothing is shown for it.
                if (IsSucceeded)
                {
                    return ServerUiUtilities.OkayImageSource;
                }
                if (IsFailed)
                {
                    return ServerUiUtilities.ErrorsImageSource;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is succeeded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is succeeded; otherwise, <c>false</c>.
        /// </value>
        public bool IsSucceeded
        {
            get
            {
                return m_BaseState == ServerBaseState.Succeeded;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is failed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is failed; otherwise, <c>false</c>.
        /// </value>
        public bool IsFailed
        {
            get
            {
                return m_BaseState == ServerBaseState.Failed;
            }
        }
        /// <summary>
        /// Gets the base state.
        /// </summary>
        /// <value>
        /// The base state.
        /// </value>
        public ServerBaseState BaseState
        {
            get { return m_BaseState; }
        }
        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public T State
        {
            get { return m_State; }
        }
        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="newBaseState">The new base state.</param>
        /// <param name="newState">The new state.</param>
        private void SetState(ServerBaseState newBaseState, T newState)
        {
            var oldBaseState = BaseState;
            var oldState = State;

            // Both fields are written before any event fires, so handlers see a consistent base
            // state and state.
            m_BaseState = newBaseState;
            m_State = newState;

            // These properties all derive from the base state, so they are raised together.
            if (oldBaseState != BaseState)
            {
                OnPropertyChanged("BaseState");
                OnPropertyChanged("IsSucceeded");
                OnPropertyChanged("IsFailed");
                OnPropertyChanged("Image");
            }
            // Text is raised along with State because subclasses build the text id from State.
            if (!oldState.Equals(m_State))
            {
                OnPropertyChanged("State");
                OnPropertyChanged("Text");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            var eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
