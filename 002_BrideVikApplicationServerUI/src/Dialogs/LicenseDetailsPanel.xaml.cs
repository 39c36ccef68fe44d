namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseDetailsPanel.xaml
    /// </summary>
    public partial class LicenseDetailsPanel
    {
        /// <summary>
        /// The panel only hosts the two detail panels declared in XAML.
        /// </summary>
        public LicenseDetailsPanel()
        {
            this.InitializeComponent();
        }
    }
}
