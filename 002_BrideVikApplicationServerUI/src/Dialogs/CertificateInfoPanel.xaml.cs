/*
 * Displays one certificate's details in a set of text boxes. Validity dates are converted from UTC
 * to local time, and dates and key length are formatted in the current culture.
 */
using System.Globalization;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for CertificateInfoPanel.xaml
    /// </summary>
    public partial class CertificateInfoPanel : UserControl
    {
        #region Construction
        public CertificateInfoPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Public methods
        public void Reset(CertificateInfo certificateInfo)
        {
            // A null certificate leaves whatever the boxes already show, so the panel is never
            // cleared by this method.
            if (certificateInfo != null)
            {
                this.LocationTextBox.Text = certificateInfo.Location;
                this.SubjectTextBox.Text = certificateInfo.Subject;
                this.IssuerTextBox.Text = certificateInfo.Issuer;
                this.ValidFromTextBox.Text = certificateInfo.ValidFromUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                this.ValidToTextBox.Text = certificateInfo.ValidToUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                this.ThumbprintTextBox.Text = certificateInfo.Thumbprint;
                this.AlgorithmTextBox.Text = certificateInfo.Algorithm;
                this.KeyLengthTextBox.Text = certificateInfo.KeyLength.ToString(CultureInfo.CurrentCulture);
            }
        }
        #endregion
    }
}
