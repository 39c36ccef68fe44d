/*
 * Shows a modal About dialog filled from an AboutBoxInfo and from localized UI strings. The static
 * ShowDialog builds the dialog through the info constructor, sets its owner and blocks until the
 * window closes. Each constructor calls InitializeComponent first, because the named elements it
 * fills exist only after the XAML is loaded. Clicking the hyperlink opens a base URL followed by a
 * language segment, and the close button closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;

namespace BrideVik
{
    /// <summary>
    /// Logic for AboutBoxDialog.xaml
    /// </summary>
    public partial class AboutBoxDialog : ExtendedDialogWindow
    {
        /// <summary>
        /// Only loads the XAML, so the texts and images keep whatever the markup sets.
        /// </summary>
        public AboutBoxDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads info and info.Version directly, so a null for either fails here.
        /// </summary>
        public AboutBoxDialog(AboutBoxInfo info)
        {
            InitializeComponent();

            Title = TextService.GetUiInstanceString("SharedControls.AboutBoxDialog.Title");
            companyImage.Source = (ImageSource)SharedControlUtilities.GetImageFromResource("CalvaTec.png");
            appImage.Source = info.ApplicationImage;
            appText.Text = info.ApplicationName;
            copyright1TextBlock.Text = TextService.GetUiInstanceString("SharedControls.AboutBoxDialog.Copyright1", info.CopyrightYear);
            copyright2TextBlock.Text = TextService.GetUiInstanceString("SharedControls.AboutBoxDialog.Copyright2");
            companyTextBlock.Text = TextService.GetUiInstanceString("SharedControls.AboutBoxDialog.Company");
            versionTextBlock.Text = TextService.GetUiInstanceString("SharedControls.AboutBoxDialog.Version", info.Version.ToString());
        }

        public static void ShowDialog(Window owner, AboutBoxInfo info)
        {
            new AboutBoxDialog(info) { Owner = owner }.ShowDialog();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CalvatecHyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var uri = RootUrlProvider.CalvaTecBaseUrl + @"/" + GetUrlLanguage();
            NavigateTo(uri);
            // Marking the event handled stops the hyperlink's own navigation, so only the built
            // URL is opened.
            e.Handled = true;
        }

        private string GetUrlLanguage()
        {
            string result;
            // For example, "de-AT" or "DE" gives "de", while any other id, such as "fr-FR", gives
            // "en".
            if (TextService.UiInstance.CurrentLanguage.Id.StartsWith("de", StringComparison.InvariantCultureIgnoreCase))
            {
                result = "de";
            }
            else
            {
                result = "en";
            }

            return result;
        }

        private void NavigateTo(string uri)
        {
            try
            {
                // Any exception from starting the process is caught and ignored, so the dialog
                // stays open.
                Process.Start(new ProcessStartInfo(uri));
            }
            catch (Exception)
            {
                
            }
        }
    }
}
