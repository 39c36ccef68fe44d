/*
 * Modal dialog that announces a newer version with the application's display name and lists the
 * full version history so the user can accept or decline. The caller reads the choice from
 * ShowDialog. Yes sets DialogResult to true, while No closes the dialog with DialogResult left
 * null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BrideVik.Web.Interfaces;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for UpdateInfoDialog.xaml
    /// </summary>
    public partial class UpdateInfoDialog : ExtendedDialogWindow
    {
        public UpdateInfoDialog(IApplicationUpdaterClient client, SoftwareVersionInfo latestSoftwareVersionInfo, IEnumerable<SoftwareVersionInfo> allSoftwareVersionInfos)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (latestSoftwareVersionInfo == null)
                throw new ArgumentNullException(nameof(latestSoftwareVersionInfo));

            if (allSoftwareVersionInfos == null)
                throw new ArgumentNullException(nameof(allSoftwareVersionInfos));

            InitializeComponent();

            // Parsing and printing again normalizes the version text, so "2.01.0" is shown as
            // "2.1.0". A malformed string throws here, before the dialog is shown.
            var version = Version.Parse(latestSoftwareVersionInfo.Version);
            string msg = TextService.UiInstance.GetParametrizedText("SharedControls.UpdateInfoDialog.NewUpdateAvailable", client.DisplayApplicationName, version.ToString()).Text;
            NewUpdateLabel.Text = msg;

            this.VersionsHistoryPanel.Initialize(allSoftwareVersionInfos);
        }

        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
