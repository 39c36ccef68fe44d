/*
 * Opens a component's PDF documentation, first downloading it into a per-user cache when it is not
 * already there. The cache path is built from the users directory, the component GUID, the short
 * name, the version and the language. A cached file is opened straight away; otherwise the file is
 * downloaded from the base URL with language and version query parameters and then opened. A null
 * users directory throws, and most other failures are written to the trace and reported as false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace BrideVik
{
    /// <summary>Central control for online documentation access.</summary>
    public static class OnlineDocumentationAccess
    {
        #region public methods

        /// <summary>Asynchronously shows the documentation file of the given component, language and version.</summary>
        public static async Task<bool> ShowDocumentationFileAsync(string usersDirectory, Guid componentGuid,
            string shortName, Version version, string downloadBaseUrl, string language,
            CancellationToken cancellationToken)
        {
            if (usersDirectory == null)
            {
                throw new ArgumentNullException(nameof(usersDirectory));
            }

            // A null or empty short name is replaced, so the file name still gets a readable
            // prefix.
            if (string.IsNullOrEmpty(shortName))
            {
                shortName = "Unknown";
            }

            // Example: short name "Tool", version 1.2 and language "en" give
            // usersDirectory\DocumentationCache\{guid}\Tool_1.2_en.pdf.
            var localFile = Path.Combine(GetDocumentationFileCacheDirectory(usersDirectory, componentGuid),
                GetDocumentationFileName(shortName, version, language));
            var localFileExists = false;
            // If File.Exists fails, the error is only traced and the file counts as not cached, so
            // the code goes on to download it.
            try
            {
                localFileExists = File.Exists(localFile);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
            
            if (localFileExists)
            {
                return ShowDocumentationFile(localFile);
            }

            // The cache folder must exist before the download writes into it; if it cannot be
            // created, the method gives up with false.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localFile));
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }

            // The folder is created before this check, so a call without a base URL can still
            // leave an empty cache folder behind.
            if (string.IsNullOrEmpty(downloadBaseUrl))
            {
                return false;
            }
            var urlString = downloadBaseUrl;
            // A base URL that already has a query gets the new parameters after "&"; otherwise "?"
            // starts the query, so both end as ...language=en&version=1.2.
            if (urlString.Contains("?"))
            {
                urlString += "&";
            }
            else
            {
                urlString += "?";
            }
            urlString += "language=" + language;
            urlString += "&version=" + version;
            var url = new Uri(urlString);
            using (var client = new WebClient())
            {
                try
                {
                    // The download writes straight to the cache path, so the next call finds the
                    // file and skips the network.
                    await client.DownloadFileTaskAsync(url, localFile).WithCancellation(cancellationToken, true);
                }
                catch (Exception ex)
                {
                    // Any failure, cancellation included, deletes the partial file so a broken
                    // file is never later taken as cached; errors from the delete are ignored.
                    try
                    {
                        File.Delete(localFile);
                    }
                    catch
                    {
                        // empty
                    }
                    AppTracer.WriteLine(ex);
                    return false;
                }
            }

            // Cancellation asked for after the download finished returns false without opening
            // anything, but the downloaded file stays in the cache.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            return ShowDocumentationFile(localFile);
        }

        #region show component online help handling

        /// <summary>Shows an default error dialog for component online help errors.</summary>
        public static void ShowOnlineDocumentationErrorDialog(string componentDisplayName)
        {
            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("SharedControls.OnlineDocumentation.Title"),
                string.Format(TextService.GetUiInstanceString("SharedControls.OnlineDocumentation.ErrorText", componentDisplayName)));
        }

        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Checks again that the file exists, then passes its path to Process.Start; trace-logged
        /// errors from either step give false, and true only means the start call returned.
        /// </summary>
        private static bool ShowDocumentationFile(string localFile)
        {
            try
            {
                if (!File.Exists(localFile))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }

            try
            {
                Process.Start(localFile);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return false;
            }
            return true;
        }

        private static string GetDocumentationFileName(string shortName, Version version, string language)
        {
            return $"{shortName}_{version}_{language}.pdf";
        }

        private static string GetDocumentationFileCacheDirectory(string usersDirectory, Guid componentGuid)
        {
            // Each component gets its own folder, named by its GUID, under DocumentationCache.
            return Path.Combine(usersDirectory, "DocumentationCache", componentGuid.ToString());
        }

        #endregion
    }
}
