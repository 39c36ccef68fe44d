/*
 * Searches the network for UPnP routers through the configuration service and lists them. A second
 * grid shows the port forwardings of the selected router. A search starts once the window loads
 * and again on each Search click. It runs on the thread pool, and the button stays disabled with a
 * searching label shown until it finishes. m_FoundRouters holds the last result and is the router
 * grid's items source; selecting a router or rebuilding the list refreshes the forwardings grid
 * and its group header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for UpnpDiagnosisDialog.xaml
    /// </summary>
    public partial class UpnpDiagnosisDialog : AppManagerDialogWindow
    {
        #region Constructors

        public UpnpDiagnosisDialog()
        {
            InitializeComponent();
            this.RoutersDataGrid.SelectionChanged += RoutersDataGrid_SelectionChanged;
            this.Loaded += UpnpDiagnosisDialog_Loaded;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Search timeout passed to the service. It defaults to 5 through the dependency property
        /// metadata.
        /// </summary>
        public int TimeoutInSeconds
        {
            get => (int)GetValue(TimeoutInSecondsProperty);
            set => SetValue(TimeoutInSecondsProperty, value);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The empty list is shown first, so the forwardings header is set before the first search
        /// returns.
        /// </summary>
        private async void UpnpDiagnosisDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= UpnpDiagnosisDialog_Loaded;
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            ResetNatRoutersList();
            await this.SearchAsync();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private async void SearchButton_OnClick(object sender, RoutedEventArgs e)
        {
            await this.SearchAsync();
        }
        /// <summary>
        /// Clears the old result before searching, so the grids stay empty while the search runs.
        /// The first ResetNatRoutersList shows the empty state and the second shows the new
        /// routers.
        /// </summary>
        private async Task SearchAsync()
        {
            this.SearchButton.IsEnabled = false;
            this.SearchingLabel.Visibility = Visibility.Visible;
            m_FoundRouters = null;

            ResetNatRoutersList();
            // The multiple-routers radio button decides whether the service should look for more
            // than one router.
            var foundRouters = await FindRoutersAsync(this.TimeoutInSeconds, MultipleRoutersRadioButton.IsChecked.GetValueOrDefault());
            m_FoundRouters = foundRouters.ToList();
            ResetNatRoutersList();

            this.SearchButton.IsEnabled = true;
            this.SearchingLabel.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Private methods
        
        /// <summary>
        /// Rebinds the router grid and selects the first router if there is one, so its forwardings
        /// show at once. The forwardings list is then refreshed directly, which covers cases where
        /// no selection change is raised.
        /// </summary>
        private void ResetNatRoutersList()
        {
            this.RoutersDataGrid.ItemsSource = m_FoundRouters;

            if (this.RoutersDataGrid.Items.Count > 0)
            { 
                this.RoutersDataGrid.SelectedIndex = 0;
            }

            ResetForwardingsList();
        }

        private void RoutersDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ResetForwardingsList();
        }

        private void ResetForwardingsList()
        {
            // With no router selected, for example when the list is empty or null, the forwardings
            // grid is cleared and the header uses the text without an address.
            if (this.RoutersDataGrid.SelectedItem is UpnpRouter selectedRouter)
            {
                this.ForwardingsDataGrid.ItemsSource = selectedRouter.PortForwardings;
                var title = TextService.UiInstance.GetParametrizedText("UpnpDiagnosisDialog.FoundForwardingsOfDevice", selectedRouter.HostIpAddress);
                title.BindToProperty(this.PortForwardingsGroupBox, AppManagerDialogGroupBox.HeaderTextProperty);
            }
            else
            {
                this.ForwardingsDataGrid.ItemsSource = null;
                var title = TextService.UiInstance.GetParametrizedText("UpnpDiagnosisDialog.FoundForwardings");
                title.BindToProperty(this.PortForwardingsGroupBox, AppManagerDialogGroupBox.HeaderTextProperty);
            }
        }

        /// <summary>
        /// Exceptions are traced and turned into an empty router list, so SearchAsync gets an empty
        /// sequence rather than an exception.
        /// </summary>
        private static async Task<IEnumerable<UpnpRouter>> FindRoutersAsync(int timeoutInSeconds, bool searchMultiple)
        {
            return await Task.Run(() =>
            {
                try
                {
                    return App.CommonConfigurationService.SearchUpnpRouters(timeoutInSeconds, searchMultiple);
                }
                catch (Exception exception)
                {
                    AppTracer.WriteLine(exception);
                    return new UpnpRouter[0];
                }
            });
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty TimeoutInSecondsProperty =
            DependencyProperty.Register(nameof(TimeoutInSeconds), typeof(int), typeof(UpnpDiagnosisDialog), new PropertyMetadata(5));

        #endregion

        #region Private fields

        /// <summary>
        /// Null until a search completes, and again while each new search runs.
        /// </summary>
        private List<UpnpRouter> m_FoundRouters;

        #endregion
    }
}
