/*
 * Exposes the gateway name and password fields of the license identification panel as plain string
 * properties. Reads and writes go straight to the text box and the password box, so the panel
 * keeps no copy of its own.
 */
namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseIdentificationPanel.xaml
    /// </summary>
    public partial class LicenseIdentificationPanel
    {
        public string FullyQualifiedGatewayName
        {
            get { return this.serverNameTextBox.Text; }
            set { this.serverNameTextBox.Text = value; }
        }

        public string Password
        {
            get { return this.passwordBox.Password; }
            set { this.passwordBox.Password = value; }
        }

        public LicenseIdentificationPanel()
        {
            this.InitializeComponent();
        }
    }
}
