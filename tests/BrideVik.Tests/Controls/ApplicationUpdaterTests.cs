/*
 * Checks that ApplicationUpdater.ClearPreviousUpdateFiles deletes only the version-named
 * subdirectories below the given version, using a unique temporary folder that finally removes.
 */
using System;
using System.IO;
using Xunit;

namespace BrideVik.Tests.Controls
{
    public class ApplicationUpdaterTests
    {
        [Fact]
        public void ClearPreviousUpdateFilesDeletesOnlyLowerVersions()
        {
            var root = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            // Four version names plus a non-version name, so the test covers lower, multi-digit,
            // equal, higher and unparsable names.
            foreach (var name in new[] { "1.4.9", "1.10.0", "1.5.0", "2.0", "notes" })
                Directory.CreateDirectory(Path.Combine(root, name));
            try
            {
                ApplicationUpdater.ClearPreviousUpdateFiles(root, new Version(1, 5, 0));

                Assert.False(Directory.Exists(Path.Combine(root, "1.4.9")));
                // 1.10.0 stays because names are compared as versions, 10 > 5 in the minor part; a
                // plain text comparison would put it below 1.5.0.
                Assert.True(Directory.Exists(Path.Combine(root, "1.10.0")));
                // A directory equal to the given version is kept, and a name that does not parse
                // as a version is left alone.
                Assert.True(Directory.Exists(Path.Combine(root, "1.5.0")));
                Assert.True(Directory.Exists(Path.Combine(root, "2.0")));
                Assert.True(Directory.Exists(Path.Combine(root, "notes")));

                // Missing directory or version: nothing happens.
                ApplicationUpdater.ClearPreviousUpdateFiles(Path.Combine(root, "none"), new Version(9, 0));
                ApplicationUpdater.ClearPreviousUpdateFiles(root, null);
                Assert.True(Directory.Exists(Path.Combine(root, "1.5.0")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
