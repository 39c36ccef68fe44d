/*
 * Fills the license details panel from the enclosing ManageLicenseDialog. It first shows this
 * machine's hardware id. If the dialog holds hardware license info, the panel shows the activation
 * time, the license name, the licensed id and the device count, and compares the two ids to pick a
 * success or an error status. With no license info, it shows prompt texts and "---" placeholders
 * instead.
 */
using System;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for HardwareBoundLicenseDetailsPanel.xaml
    /// </summary>
    public partial class HardwareBoundLicenseDetailsPanel
    {
        public HardwareBoundLicenseDetailsPanel()
        {
            InitializeComponent();

            this.Loaded += HardwareBoundLicenseDetailsPanel_Loaded;
        }

        private void HardwareBoundLicenseDetailsPanel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler detaches itself, so the automatic refresh happens on the first Loaded
            // event only; any later refresh must come from a direct call to the public UpdateAll.
            this.Loaded -= HardwareBoundLicenseDetailsPanel_Loaded;

            this.UpdateAll();
        }

        public void UpdateAll()
        {
            // Walks the logical tree up to the hosting ManageLicenseDialog, which supplies both
            // the license info and the hardware id shown below.
            var parent = UIUtilities.FindLogicalParent<ManageLicenseDialog>(this);

            var hardwareLicenseInfo = parent.GetHardwareLicenseInfoOrNull();
            var displayedHardwareId = parent.GetHardwareId();
            this.ThisOperatorDeviceIdValueLabel.Text = displayedHardwareId;
            if (hardwareLicenseInfo != null)
            {
                // The stored activation time is marked as UTC before conversion, so ToLocalTime
                // shifts it by the local offset instead of treating it as already local.
                var activatedOn = DateTime.SpecifyKind(hardwareLicenseInfo.CurrentHardwareActivatedOn, DateTimeKind.Utc).ToLocalTime();
                var licenseName = hardwareLicenseInfo.FullyQualifiedLicenseName;
                var licensedHardwareId = hardwareLicenseInfo.CurrentHardwareId;

                this.ActivatedOnValueLabel.Text = activatedOn.ToString(CultureInfo.CurrentCulture);
                this.LicenseNameValueLabel.Text = licenseName;
                this.LicensedOperatorDeviceIdValueLabel.Text = licensedHardwareId;
                // A missing device count is shown as 0 rather than left blank.
                this.MaxAllowedUsersValueLabel.Text = (hardwareLicenseInfo.NumberOfGrantedOperatorDevices ?? 0).ToString(CultureInfo.InvariantCulture);

                // The ids are matched case-insensitively, so "ab12" and "AB12" count as the same
                // device and give the green success status.
                if (String.Compare(displayedHardwareId, licensedHardwareId, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    TextService.UiInstance.GetText("ManageLicenseDialog.HardwareBoundLicenseDetailsPanel.Status.LicenseCheckSuccessful").BindToProperty(this.StatusTextLabel, System.Windows.Controls.TextBlock.TextProperty);
                    this.StatusTextLabel.Foreground = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    TextService.UiInstance.GetText("ManageLicenseDialog.HardwareBoundLicenseDetailsPanel.Status.LicenseCheckError").BindToProperty(this.StatusTextLabel, System.Windows.Controls.TextBlock.TextProperty);
                    this.StatusTextLabel.Foreground = System.Windows.Media.Brushes.Red;
                }
            }
            else
            {
                TextService.UiInstance.GetText("ManageLicenseDialog.HardwareBoundLicenseDetailsPanel.Status.EnterLicenseDetails").BindToProperty(this.StatusTextLabel, System.Windows.Controls.TextBlock.TextProperty);
                // Clearing the local Foreground value lets the label fall back to its inherited or
                // styled color after an earlier red or green status.
                this.StatusTextLabel.ClearValue(System.Windows.Controls.Control.ForegroundProperty);
                TextService.UiInstance.GetText("ManageLicenseDialog.HardwareBoundLicenseDetailsPanel.Status.NoLicenseActivatedYet").BindToProperty(this.ActivatedOnValueLabel, System.Windows.Controls.TextBlock.TextProperty);
                this.LicenseNameValueLabel.Text = "---";
                this.LicensedOperatorDeviceIdValueLabel.Text = "---";
                this.MaxAllowedUsersValueLabel.Text = "---";
            }
        }
    }
}
