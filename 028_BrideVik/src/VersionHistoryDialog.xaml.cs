/*
 * Dialog that loads the client application's version history when it first appears and shows it in
 * a panel. A loading text is visible until the request finishes. If the request returns null, the
 * text switches to an error message and the history panel stays hidden.
 */
using System;
using System.Threading;
using System.Windows;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for VersionHistoryDialog.xaml
    /// </summary>
    public partial class VersionHistoryDialog : ExtendedDialogWindow
    {
        private readonly IApplicationUpdaterClient m_ApplicationUpdaterClient;

        public VersionHistoryDialog(IApplicationUpdaterClient client)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            InitializeComponent();

            // Kept so the Loaded handler can read InternalApplicationName.
            m_ApplicationUpdaterClient = client;

            this.Loaded += VersionHistoryDialog_Loaded;
        }

        /// <summary>
        /// Declared async void because it is an event handler. In WPF the code after the await
        /// resumes on the UI thread, so it can change visibilities and bindings directly.
        /// </summary>
        private async void VersionHistoryDialog_Loaded(object sender, RoutedEventArgs e)
        {
            VersionsHistoryPanel.Visibility = Visibility.Collapsed;
            InfoPanel.Visibility = Visibility.Visible;
            TextService.UiInstance.GetText("SharedControls.VersionHistoryDialog.Loading").BindToProperty(InfoLabel, System.Windows.Controls.TextBlock.TextProperty);

            var allSoftwareVersionInfos = await SoftwareVersionInfosClient.GetAllSoftwareVersionInfosAsync(m_ApplicationUpdaterClient.InternalApplicationName, TextService.UiInstance.CurrentLanguage.Id, CancellationToken.None);

            if (allSoftwareVersionInfos == null)
            {
                TextService.UiInstance.GetText("SharedControls.VersionHistoryDialog.Error").BindToProperty(InfoLabel, System.Windows.Controls.TextBlock.TextProperty);
                return;
            }

            VersionsHistoryPanel.Visibility = Visibility.Visible;
            InfoPanel.Visibility = Visibility.Collapsed;
            this.VersionsHistoryPanel.Initialize(allSoftwareVersionInfos);
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
