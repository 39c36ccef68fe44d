/*
 * Redirects the desktop folder to a temporary directory and creates a diagnosis report for an
 * exception. It checks that a zip holding the exception text lands on that desktop and that a
 * report folder appears under Reports.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrideVik.DiagnosisReport;
using Xunit;

namespace BrideVik.Tests.Foundation
{
    public class DiagnosisReportTests
    {
        [Fact]
        public void DiagnosisReportIsZippedToTheDesktop()
        {
            string root = Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"));
            string desktop = Path.Combine(root, "Desktop");
            Directory.CreateDirectory(desktop);
            // Mono takes the desktop folder from XDG_DESKTOP_DIR.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            // This guards the redirect; if the variable were ignored, the zip would go to the real
            // desktop.
            Assert.Equal(desktop, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));

            DiagnosisHelper.SetDefaultDiagnosisHandler(Path.Combine(root, "Reports"), "Test");
            DiagnosisHelper.CreateDiagnosisReports(new InvalidOperationException("Disk broken"));

            // The prefix "Test" passed to SetDefaultDiagnosisHandler appears both in the zip name
            // and in the Diag_Test_ folder name.
            string zip = Assert.Single(Directory.GetFiles(desktop, "Test_ErrorReport_*.zip"));
            using (var archive = ZipFile.OpenRead(zip))
            {
                var entry = archive.Entries.Single(e => e.Name == "UnhandledException.txt");
                using (var reader = new StreamReader(entry.Open()))
                    Assert.Contains("Disk broken", reader.ReadToEnd());
            }
            Assert.Single(Directory.GetDirectories(Path.Combine(root, "Reports"), "Diag_Test_*"));
        }
    }
}
