/*
 * Shows the server id and the offline license key, and lets the user choose between an online and
 * an offline server login. The radio buttons enable the matching input panels. On load it fills
 * itself from App.CommonConfigurationService, and ManageLicenseDialog reads its properties when
 * applying. The button for getting a license key asks the enclosing ManageLicenseDialog for a
 * machine key and puts the result into the key text box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Licensing;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for OthersLicenseDetailsPanel.xaml
    /// </summary>
    public partial class OthersLicenseDetailsPanel : UserControl
    {
        public OthersLicenseDetailsPanel()
        {
            InitializeComponent();
            this.Loaded += OthersLicenseDetailsPanel_Loaded;
        }

        /// <summary>
        /// Runs once, since it unsubscribes itself. If any configuration read throws, the remaining
        /// fields keep their XAML defaults.
        /// </summary>
        private void OthersLicenseDetailsPanel_Loaded(
            object sender, RoutedEventArgs e)
        {
            this.Loaded -= OthersLicenseDetailsPanel_Loaded;
            try
            {
                this.serverIdTextBox.Text = App.CommonConfigurationService.GetServerId();

                this.licenseKeyTextBox.Text = App.CommonConfigurationService.GetOfflineLicenseKey();

                var isOfflineServerLogin = App.CommonConfigurationService.GetIsOfflineServerLogin();

                this.offlineRadioButton.IsChecked = isOfflineServerLogin;
                this.onlineRadioButton.IsChecked = isOfflineServerLogin == false;
            }
            catch (Exception ex)
            {
                // ServiceAgent not availables
            }
        }

        public string ServerId
        {
            get { return this.serverIdTextBox.Text; }
        }

        /// <summary>
        /// An unset (null) offline radio button reads as false, which means online. The setter sets
        /// both buttons so they never disagree.
        /// </summary>
        public bool IsOfflineLicense
        {
            get
            {
                if (this.offlineRadioButton.IsChecked.HasValue)
                {
                    return this.offlineRadioButton.IsChecked.Value;
                }

                return false;
            }
            set
            {
                this.offlineRadioButton.IsChecked = value;
                this.onlineRadioButton.IsChecked = value == false;
            }
        }

        public string OfflineLicenseKey
        {
            get
            {
                return this.licenseKeyTextBox.Text;
            }
        }

        public bool ForceOverride
        {
            get
            {
                // A null check state counts as not forcing an override.
                return (this.forceOverrideCheckBox.IsChecked.HasValue) ? this.forceOverrideCheckBox.IsChecked.Value : false;
            }
        }

        /// <summary>
        /// Checked events that fire before the panel has loaded are ignored, so panel enabling
        /// starts only after load.
        /// </summary>
        private void OnlineRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
            {
                return;
            }

            this.UpdatePanelsEnabled();
        }

        private void OfflineRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
            {
                return;
            }

            this.UpdatePanelsEnabled();
        }

        /// <summary>
        /// Online enables only the online panel. Offline enables the offline panel and the license
        /// key panel together.
        /// </summary>
        private void UpdatePanelsEnabled()
        {
            var isOnline = this.onlineRadioButton.IsChecked.HasValue && this.onlineRadioButton.IsChecked.Value;
            this.onlinePanel.IsEnabled = isOnline;
            this.offlinePanel.IsEnabled = (isOnline == false);
            this.licenseKeyPanel.IsEnabled = this.offlinePanel.IsEnabled;
        }

        /// <summary>
        /// The button is disabled during the request. A null or empty key leaves the current text
        /// box content unchanged.
        /// </summary>
        private async void GetLicenesKeyButton_OnClick(
            object sender,
            RoutedEventArgs e)
        {
            this.getLicenesKeyButton.IsEnabled = false;

            var machineLicenseKey = await GetMachineLicenseKeyAsync();
            if (!string.IsNullOrEmpty(machineLicenseKey))
            {
                this.licenseKeyTextBox.Text = machineLicenseKey;
            }
            this.getLicenesKeyButton.IsEnabled = true;
        }

        /// <summary>
        /// Delegates to the nearest ManageLicenseDialog found among the logical parents, which owns
        /// the credentials needed for the request.
        /// </summary>
        private async Task<string> GetMachineLicenseKeyAsync()
        {
            var parent = BrideVik.UIUtilities
                .FindLogicalParent<ManageLicenseDialog>(this);

            return await parent.GetMachineLicenseKeyAsync();
        }

    }
}
