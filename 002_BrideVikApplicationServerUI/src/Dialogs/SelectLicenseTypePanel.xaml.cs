/*
 * Holds the choice between a hardware-bound license and the other license types as two radio
 * buttons. It raises IsHardwareBoundLicenseChanged whenever either button becomes checked, and
 * ManageLicenseDialog reacts by refreshing its panels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectLicenseTypePanel.xaml
    /// </summary>
    public partial class SelectLicenseTypePanel : UserControl
    {
        public event EventHandler IsHardwareBoundLicenseChanged;

        public SelectLicenseTypePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null check state reads as false. Setting the property checks the hardware-bound button
        /// for true or the others button for false.
        /// </summary>
        public bool IsHardwareBoundLicense
        {
            get
            {
                return HardwareBoundRadioButton.IsChecked.GetValueOrDefault();
            }
            set
            {
                if(value)
                {
                    HardwareBoundRadioButton.IsChecked = true;
                }
                else
                {
                    OthersRadioButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Both handlers raise the same event with empty arguments, so listeners read
        /// IsHardwareBoundLicense again to learn the new choice.
        /// </summary>
        private void OnlineRadioButton_OnChecked(
            object sender,
            RoutedEventArgs e)
        {
            IsHardwareBoundLicenseChanged?.Invoke(this, EventArgs.Empty);
        }
        private void OthersRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            IsHardwareBoundLicenseChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
