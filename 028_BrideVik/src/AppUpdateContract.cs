/*
 * Checks a web service for a newer build of the client application, asks the user whether to
 * install it, and passes a downloaded setup file back to the client. The overload of
 * CheckForUpdateAsync that takes only a client drives the flow: the version query, then the dialog
 * in ShowShouldInstallUpdateMessageBoxAsync, then InstallUpdateAsync. A static flag stops
 * overlapping runs. SoftwareVersionInfosClient sends JSON GET requests and returns null when a
 * request or parse fails, so callers test for null instead of catching. Calls that touch the
 * client's window go through its Dispatcher when made from another thread, and user choices are
 * stored through the client's SettingsManager under the keys in ApplicationUpdateSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

namespace BrideVik
{
    public static class ApplicationUpdater
    {
        /// <summary>
        /// Set while a check is running. It is read and written only under m_LockObject, so two
        /// callers cannot both pass the guard.
        /// </summary>
        private static bool m_IsInCheckForUpdate;
        private static readonly object m_LockObject = new object();

        /// <summary>
        /// A call made while another check is still running returns at once without any message.
        /// Every exception, including the null-client one, is logged and swallowed here, so callers
        /// never see a failure.
        /// </summary>
        public static async Task CheckForUpdateAsync(IApplicationUpdaterClient client)
        {
            // The flag is tested and set under the lock, but the awaited work below runs outside
            // it because C# does not allow await inside a lock block.
            lock (m_LockObject)
            {
                if (m_IsInCheckForUpdate)
                    return;

                m_IsInCheckForUpdate = true;
            }

            try
            {
                if (client == null)
                    throw new ArgumentNullException(nameof(client));

                // The query uses the UI language id from TextService, and the server receives only
                // its first two characters (see GetAsync).
                CheckForUpdateResult result = await CheckForUpdateAsync(client.InternalApplicationName, client.CurrentVersion, TextService.UiInstance.CurrentLanguage.Id, CancellationToken.None);

                if (result == null || !result.IsSucceeded)
                {
                    ShowCheckForUpdateErrorMessageBox();
                    return;
                }

                SoftwareVersionInfo softwareVersionInfo = result.SoftwareVersionInfo;

                // A result with no version info means no newer version was found, which includes
                // the case where the server request returned null.
                if (softwareVersionInfo == null)
                {
                    ShowNoUpdateAvailableMessageBox();
                    return;
                }

                bool shouldInstallUpdate = await ShowShouldInstallUpdateMessageBoxAsync(client, TextService.UiInstance.CurrentLanguage.Id, softwareVersionInfo);

                if (!shouldInstallUpdate)
                    return;

                // Reached only when the user pressed Yes in the update dialog.
                await InstallUpdateAsync(client, softwareVersionInfo);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex, nameof(CheckForUpdateAsync));
            }
            finally
            {
                // The flag is reset in finally so that an exception or early return still allows
                // the next check.
                lock (m_LockObject)
                {
                    m_IsInCheckForUpdate = false;
                }
            }
        }

        /// <summary>
        /// Fetches the full version history and shows UpdateInfoDialog modally over the client's
        /// main window. It returns true only when the user pressed Yes. If the history cannot be
        /// fetched, no dialog is shown and the result stays false. A false result stores the
        /// offered version as LastVersionDenied.
        /// </summary>
        public static async Task<bool> ShowShouldInstallUpdateMessageBoxAsync(IApplicationUpdaterClient client, string language, SoftwareVersionInfo latestSoftwareVersionInfo)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            if (latestSoftwareVersionInfo == null)
                throw new ArgumentNullException(nameof(latestSoftwareVersionInfo));

            var allSoftwareVersionInfos = await SoftwareVersionInfosClient.GetAllSoftwareVersionInfosAsync(client.InternalApplicationName, language, CancellationToken.None);

            bool installUpdate = false;

            if (allSoftwareVersionInfos != null)
            {
                var updateInfoDialog = new UpdateInfoDialog(client, latestSoftwareVersionInfo, allSoftwareVersionInfos)
                {
                    Owner = client.MainWindow
                };

                // ShowDialog returns null when the dialog closes without setting DialogResult, as
                // the No button does, and that counts as declining.
                installUpdate = updateInfoDialog.ShowDialog() ?? false;
                // LastCheckedOn is stamped only when the dialog was actually shown.
                client.SettingsManager.SetSettingValue(ApplicationUpdateSettings.LastCheckedOn, DateTime.Now);
                client.SettingsManager.SaveDelayed();
            }


            string caption = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.NewUpdateAvailable.Title").Text;
            // Parsing and printing again normalizes the server string, so "2.01.0" becomes "2.1.0"
            // and the stored denied version has the form Version.ToString produces. A malformed
            // string throws here.
            var version = Version.Parse(latestSoftwareVersionInfo.Version);
            string msg = TextService.UiInstance.GetParametrizedText("SharedControls.ApplicationUpdater.NewUpdateAvailable.Question", client.DisplayApplicationName, version.ToString()).Text;

            if (!installUpdate)
            {
                client.SettingsManager.SetSettingValue(ApplicationUpdateSettings.LastVersionDenied, version.ToString());
                client.SettingsManager.SaveDelayed();
            }
            return installUpdate;
        }

        public static void ShowUpdateCanceledMessageBox(Window owner = null)
        {
            string caption = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.DownloadUpdate.Title").Text;
            string msg = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.NewUpdateAvailable.UpdateCanceled").Text;
            FeedbackDialog.ShowMessage(caption, msg, FeedbackType.Info, owner);
        }

        public static void ShowNoUpdateAvailableMessageBox(Window owner = null)
        {
            string caption = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.CheckForUpdate.Title").Text;
            string msg = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.NewUpdateAvailable.NoNewVersionAvailable").Text;
            FeedbackDialog.ShowMessage(caption, msg, FeedbackType.Info, owner);
        }

        public static void ShowCheckForUpdateErrorMessageBox(Window owner = null)
        {
            string caption = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.CheckForUpdate.Title").Text;
            string msg = TextService.UiInstance.GetText("SharedControls.ApplicationUpdater.CheckForUpdate.ErrorWhileCheckingForUpdate").Text;
            FeedbackDialog.ShowCriticalErrorMessage(caption, msg);
        }

        /// <summary>
        /// Lets the client prepare for installation, downloads the setup file, then asks the client
        /// to close with that file. PrepareInstall, Close and InstallCanceled all run on the main
        /// window's thread. From another thread they are invoked synchronously through its
        /// Dispatcher. A false result from PrepareInstall stops the method before any download
        /// starts.
        /// </summary>
        public static async Task InstallUpdateAsync(IApplicationUpdaterClient applicationUpdaterClient, SoftwareVersionInfo softwareVersionInfo)
        {
            if (applicationUpdaterClient == null)
                throw new ArgumentNullException(nameof(applicationUpdaterClient));

            if (softwareVersionInfo == null)
                throw new ArgumentNullException(nameof(softwareVersionInfo));

            bool prepareCloseResult = false;

            // CheckAccess is true on the thread that owns the window. Dispatcher.Invoke blocks
            // until the delegate has run, so prepareCloseResult is set before it is read below.
            if (applicationUpdaterClient.MainWindow.CheckAccess())
            {
                prepareCloseResult = applicationUpdaterClient.PrepareInstall();
            }
            else
            {
                applicationUpdaterClient.MainWindow.Dispatcher.Invoke(() =>
                {
                    prepareCloseResult = applicationUpdaterClient.PrepareInstall();
                });
            }

            if (!prepareCloseResult)
            {
                ShowUpdateCanceledMessageBox(applicationUpdaterClient.MainWindow);
                return;
            }

            var updateDownloader = new ApplicationUpdateDownloader(applicationUpdaterClient, softwareVersionInfo);

            // A null or empty path is treated as a failed or aborted download.
            string setupFile = await updateDownloader.GetDownloadedSetupFilePathAsync();

            if (!string.IsNullOrEmpty(setupFile))
            {
                CallClientClose(applicationUpdaterClient, setupFile);
            }
            else
            {
                // The client is notified before the user sees the canceled message.
                CallClientAborted(applicationUpdaterClient);
                ShowUpdateCanceledMessageBox(applicationUpdaterClient.MainWindow);
            }
        }

        /// <summary>
        /// Starts the setup file through Process.Start. A failure to launch is ignored, so the
        /// caller gets no signal about whether setup ran.
        /// </summary>
        public static void RunSetup(string setupFile)
        {
            try
            {
                System.Diagnostics.Process.Start(setupFile);
            }
            catch (Exception)
            {
                //nop
            }
        }

        private static void CallClientClose(IApplicationUpdaterClient client, string setupFile)
        {
            if (client.MainWindow.CheckAccess())
            {
                client.Close(setupFile);
            }
            else
            {
                client.MainWindow.Dispatcher.Invoke(() =>
                {
                    client.Close(setupFile);
                });
            }
        }

        private static void CallClientAborted(IApplicationUpdaterClient client)
        {
            if (client.MainWindow.CheckAccess())
            {
                client.InstallCanceled();
            }
            else
            {
                client.MainWindow.Dispatcher.Invoke(() =>
                {
                    client.InstallCanceled();
                });
            }
        }

        /// <summary>
        /// Asks the server for the latest version of componentName and compares it with
        /// currentVersion. Only a strictly greater version counts as an update. With current 2.0.5,
        /// a latest of "2.1.0" is returned, while "2.0.5" or no reply yields a result with null
        /// info. Both returns set IsSucceeded to true. A malformed version string makes
        /// Version.Parse throw to the caller.
        /// </summary>
        public static async Task<CheckForUpdateResult> CheckForUpdateAsync(string componentName, Version currentVersion, string language, CancellationToken token)
        {
            if (componentName == null)
                throw new ArgumentNullException(nameof(componentName));

            if (currentVersion == null)
                throw new ArgumentNullException(nameof(currentVersion));

            if (language == null)
                throw new ArgumentNullException(nameof(language));

            SoftwareVersionInfo latestSoftwareVersionInfo = await SoftwareVersionInfosClient.GetLatestSoftwareVersionInfoAsync(componentName, language, token);

            if (latestSoftwareVersionInfo != null)
            {
                Version latestVersion = Version.Parse(latestSoftwareVersionInfo.Version);

                if (latestVersion > currentVersion)
                    return new CheckForUpdateResult(true, latestSoftwareVersionInfo);
            }

            return new CheckForUpdateResult(true, null);
        }

        /// <summary>
        /// Deletes, with their contents, the subfolders of updatesDirectory whose names parse as a
        /// version lower than currentVersion. With current 3.2.0, "3.1.9" is removed, "3.2.0" and
        /// "4.0" stay, and "temp" is skipped because its name does not parse. Null or empty input
        /// or a missing directory means nothing is done. The first I/O error ends the loop silently
        /// and leaves later folders in place.
        /// </summary>
        public static void ClearPreviousUpdateFiles(string updatesDirectory, Version currentVersion)
        {
            if (string.IsNullOrEmpty(updatesDirectory))
                return;

            if (currentVersion == null)
                return;

            try
            {
                if (!Directory.Exists(updatesDirectory))
                    return;

                var directories = Directory.GetDirectories(updatesDirectory);

                foreach (var directory in directories)
                {
                    if (Version.TryParse(Path.GetFileName(directory), out Version version))
                    {
                        if (version < currentVersion)
                            Directory.Delete(directory, true);
                    }
                }
            }
            catch (Exception)
            {
                // nop
            }
        }
    }

    /// <summary>
    /// Setting keys under the "ApplicationUpdater" section. The static constructor creates them
    /// once, before first use, with defaults of null, null and true.
    /// </summary>
    public static class ApplicationUpdateSettings
    {
        static ApplicationUpdateSettings()
        {
            LastCheckedOn = new SettingDescription<DateTime?>("ApplicationUpdater", "LastCheckedOn", null);
            LastVersionDenied = new SettingDescription<string>("ApplicationUpdater", "LastVersionDenied", null);
            AutomaticallyCheckForUpdates = new SettingDescription<bool>("ApplicationUpdater", "AutomaticallyCheckForUpdates", true);
        }

        /// <summary>
        /// Written with DateTime.Now after the update dialog has been shown.
        /// </summary>
        public static SettingDescription<DateTime?> LastCheckedOn { get; private set; }
        /// <summary>
        /// Holds the normalized version string the user last declined.
        /// </summary>
        public static SettingDescription<string> LastVersionDenied { get; private set; }
        public static SettingDescription<bool> AutomaticallyCheckForUpdates { get; private set; }
    }

    /// <summary>
    /// Immutable pair of a success flag and the newer version info, which is null when no newer
    /// version exists.
    /// </summary>
    public class CheckForUpdateResult
    {
        public CheckForUpdateResult(bool isSucceeded, SoftwareVersionInfo softwareVersionInfo)
        {
            IsSucceeded = isSucceeded;
            SoftwareVersionInfo = softwareVersionInfo;
        }

        public SoftwareVersionInfo SoftwareVersionInfo { get; private set; }

        public bool IsSucceeded { get; private set; }
    }

    /// <summary>
    /// Fetches version data as JSON from two fixed API paths under RootUrlProvider.UnifiedEBaseUrl.
    /// </summary>
    static class SoftwareVersionInfosClient
    {
        public static async Task<SoftwareVersionInfo> GetLatestSoftwareVersionInfoAsync(string componentName, string language, CancellationToken token)
        {
            if (componentName == null)
                throw new ArgumentNullException(nameof(componentName));

            if (language == null)
                throw new ArgumentNullException(nameof(language));

            return await GetAsync<SoftwareVersionInfo>(componentName, "api/SoftwareVersionInfos/GetLatestSoftwareVersionInfo", language, token);
        }

        public static async Task<System.Collections.Generic.IEnumerable<SoftwareVersionInfo>> GetAllSoftwareVersionInfosAsync(string componentName, string language, CancellationToken token)
        {
            if (componentName == null)
                throw new ArgumentNullException(nameof(componentName));

            if (language == null)
                throw new ArgumentNullException(nameof(language));

            return await GetAsync<System.Collections.Generic.IEnumerable<SoftwareVersionInfo>>(componentName, "api/SoftwareVersionInfos/GetAllSoftwareVersionInfos", language, token);
        }

        /// <summary>
        /// Builds the URL from base, path and query, then deserializes the JSON body into T. A
        /// failure during the request or deserialization is logged and becomes null. Only the steps
        /// before the try block can throw.
        /// </summary>
        private static async Task<T> GetAsync<T>(string componentName, string url, string language, CancellationToken token) where T : class
        {
            var uriBuilder = new UriBuilder(RootUrlProvider.UnifiedEBaseUrl);
            uriBuilder.Path = url;

            var nvc = new System.Collections.Specialized.NameValueCollection();
            nvc["softwareName"] = componentName;
            // Keeps only the first two characters of the language id, so "de-DE" becomes "de". An
            // id shorter than two characters throws ArgumentOutOfRangeException before the try
            // block.
            nvc["language"] = language.Substring(0, 2);
            uriBuilder.Query = ToQueryString(nvc);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
                request.Method = "GET";
                request.Timeout = 7000;
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json";
                var response = await request.GetResponseAsync();
                return GetDeserializedObject<T>(response);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex, nameof(GetAsync));
                return null;
            }
        }

        /// <summary>
        /// Reads the whole body as text, encodes it again as UTF-8 and deserializes it with
        /// DataContractJsonSerializer, which expects dates as yyyy-MM-dd'T'HH:mm:ss.FFF. The
        /// as-cast yields null if the object read is not a T.
        /// </summary>
        private static T GetDeserializedObject<T>(WebResponse response) where T : class
        {
            string responseResult;

            using (var responseReader = new StreamReader(response.GetResponseStream()))
            {
                responseResult = responseReader.ReadToEnd();
            }

            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(responseResult)))
            {
                var deserializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T), new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings() { DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-dd'T'HH:mm:ss.FFF") });
                return deserializer.ReadObject(ms) as T;
            }
        }

        /// <summary>
        /// Joins URL-encoded key=value pairs with '&amp;', one pair for each value of each key. For
        /// example, softwareName "My App" and language "de" give
        /// "softwareName=My+App&amp;language=de".
        /// </summary>
        private static string ToQueryString(System.Collections.Specialized.NameValueCollection nvc)
        {
            var pairs = (from key in nvc.AllKeys
                         from value in nvc.GetValues(key)
                         select string.Format("{0}={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(value)))
                        .ToArray();
            return string.Join("&", pairs);
        }
    }
}
