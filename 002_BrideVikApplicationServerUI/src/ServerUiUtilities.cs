/*
 * Static helpers the UI calls around the common configuration service. They install every
 * communication setup, read the server identity data, open the licence dialog and web pages, and
 * supply cached status images. The service calls catch exceptions, trace them, and return a failed
 * result or null, so callers get a value instead of an exception. The async variant runs the
 * identity read on a thread pool thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.UI.Dialogs;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Helpers of the App Manager's screens around the configuration service.
    /// </summary>
    public static class ServerUiUtilities
    {
        /// <summary>
        /// Each image is loaded on first use and frozen, so it can be shared and used from other
        /// threads.
        /// </summary>
        private static BitmapImage s_OkayImageSource;
        private static BitmapImage s_ErrorsImageSource;

        public static BitmapImage OkayImageSource => s_OkayImageSource ?? (s_OkayImageSource = GetImage("succeeded.png"));

        public static BitmapImage ErrorsImageSource => s_ErrorsImageSource ?? (s_ErrorsImageSource = GetImage("error.png"));

        /// <summary>
        /// Installs (or repairs) every communication setup: certificate, URL reservation, https
        /// binding, firewall exception and port forwarding. A failing call gives a failed result.
        /// </summary>
        public static ExcecuteCommunicationSetupActionResult InstallAllCommunicationSetups()
        {
            try
            {
                // Every member of CommunicationSetupType goes into the list, so the whole enum is
                // installed in one call.
                var setups = Enum.GetValues(typeof(CommunicationSetupType)).Cast<CommunicationSetupType>().ToList();
                // A null reply is replaced by a new result that has the class's default values.
                return App.CommonConfigurationService.ExcecuteCommunicationSetups(setups, CommunicationSetupActionType.Install)
                       ?? new ExcecuteCommunicationSetupActionResult();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return new ExcecuteCommunicationSetupActionResult { Succeeded = false, ErrorText = ex.Message };
            }
        }

        public static bool? ShowGetLicenseDialog()
        {
            // Without a current application the owner is null, and the dialog opens without an
            // owner window.
            var dialog = new GetLicenseDialog { Owner = Application.Current?.MainWindow };
            return dialog.ShowDialog();
        }

        /// <summary>Opens the address in the default browser; a failure is only traced.</summary>
        public static void NavigateTo(string url)
        {
            try
            {
                // UseShellExecute lets the system choose the default handler for the address.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        /// <summary>Two-letter language of the web pages, from the current UI language.</summary>
        public static string GetUrlLanguage()
        {
            var id = TextService.UiInstance?.CurrentLanguage?.Id;
            // Example: an id of de-DE gives de. A null, empty or one-character id falls back to
            // en.
            return string.IsNullOrEmpty(id) || id.Length < 2 ? "en" : id.Substring(0, 2).ToLowerInvariant();
        }

        /// <summary>Null when the service can't be asked.</summary>
        public static ServerIdentityUpdateData GetServerIdentityUpdateData()
        {
            try
            {
                var service = App.CommonConfigurationService;
                // The four calls run in order on the same service. If any one of them throws, the
                // whole result is null rather than partly filled.
                return new ServerIdentityUpdateData
                {
                    ServerAddressInfo = service.GetServerAddressInfo(),
                    GatewayOperationMode = service.GetGatewayOperationMode(),
                    NetworkAdapterInfo = service.GetNetworkAdapter(),
                    MessagingServiceUrl = service.GetMessagingServiceUrl()
                };
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return null;
            }
        }

        public static Task<ServerIdentityUpdateData> GetServerIdentityUpdateDataAsync()
        {
            return Task.Run(() => GetServerIdentityUpdateData());
        }

        private static BitmapImage GetImage(string fileName)
        {
            var image = UIUtilities.GetImageFromResource(typeof(ServerUiUtilities).Assembly, "_Resources/" + fileName);
            // If the resource lookup gives null, no freeze is attempted and null is returned. The
            // cached property then stays null and tries again on its next read.
            image?.Freeze();
            return image;
        }
    }
}
