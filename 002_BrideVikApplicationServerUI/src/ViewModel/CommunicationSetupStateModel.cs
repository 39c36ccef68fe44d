using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
    /// <summary>
    /// View data for one communication setup state: icon, setup name and state description.
    /// </summary>
    internal class CommunicationSetupStateModel
    {
        /// <summary>
        /// The communication setup state.
        /// </summary>
        private readonly CommunicationSetupState m_ConfigurationSetupState;
        public CommunicationSetupState CommunicationSetupState { get { return m_ConfigurationSetupState; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationSetupStateModel"/> class.
        /// </summary>
        /// <param name="state">The state needs to be inherited from ConfigurationSetupState.</param>
        /// <exception cref="System.ArgumentNullException">state</exception>
        public CommunicationSetupStateModel(CommunicationSetupState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            m_ConfigurationSetupState = state;
        }

        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public BitmapSource Image
        {
            get
            {
                // No icon is shown while installing. Otherwise the icon is the success or error
                // image, depending on IsInstalled.
                if (m_ConfigurationSetupState.IsInstalling)
                {
                    return null;
                }
                // The relative pack URI names this assembly, so the images must be resources under
                // _Resources in it, e.g. "/<assembly>;component/_Resources/error.png". A new
                // BitmapImage is built on each read.
                var appAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                var imageUri = m_ConfigurationSetupState.IsInstalled ? "succeeded.png" : "error.png"; 
                var uri = new Uri("/" + appAssemblyName + ";component/_Resources/" + imageUri, UriKind.Relative);
                var imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.UriSource = uri;
                imageSource.EndInit();
                return imageSource;
            }
        }
        /// <summary>
        /// Gets the name of the setup.
        /// </summary>
        /// <value>
        /// The name of the setup.
        /// </value>
        public IMultiLanguageText SetupName
        {
            get
            {
                // The text id uses the enum member name, e.g.
                // "CommunicationSetupStates.SetupName.Firewall".
                var uiTextId = "CommunicationSetupStates.SetupName." + m_ConfigurationSetupState.SetupType.ToString();
                return TextService.UiInstance.GetText(uiTextId);
            }
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public IMultiLanguageText Description
        {
            get
            {
                return GetStateDescription();
            }
        }

        /// <summary>
        /// Gets the state description.
        /// </summary>
        /// <returns></returns>
        public IMultiLanguageText GetStateDescription()
        {
            // The same numeric State is read as PortState for PortForwarding and as SetupState for
            // all other setup types, as the service reports them.
            if (m_ConfigurationSetupState.SetupType != CommunicationSetupType.PortForwarding)
            {
                var uiTextId = "CommunicationSetupStates." + m_ConfigurationSetupState.SetupType.ToString() + "." + GetSetupState().ToString();
                return TextService.UiInstance.GetText(uiTextId);
            }
            else
            {
                string uiTextId;
                if (m_ConfigurationSetupState.IsInstalling)
                {
                    uiTextId = "CommunicationSetupStates.PortForwarding.Installing";
                }
                else
                {
                    uiTextId = "CommunicationSetupStates." + m_ConfigurationSetupState.SetupType.ToString() + "." + GetPortState().ToString();
                }
                return TextService.UiInstance.GetText(uiTextId);
            }
        }

        /// <summary>
        /// Gets the state of the setup.
        /// </summary>
        /// <returns>SetupState.</returns>
        private SetupState GetSetupState()
        {
            // This is a plain cast. A value without a named member turns into its number in the
            // text id.
            return (SetupState)m_ConfigurationSetupState.State;
        }

        /// <summary>
        /// Gets the state of the port.
        /// </summary>
        /// <returns>PortState.</returns>
        private PortState GetPortState()
        {
            return (PortState)m_ConfigurationSetupState.State;
        }
    }
}
