/*
 * Exercises the trace listener and its file storage. One test writes a user entry and a plain
 * debug line, saves, and opens a second listener on the same folder to see which entries survive.
 * The other test writes entries straight to storage and checks that they are split into monthly
 * files by timestamp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BrideVik.Tests.Foundation
{
    public class AppTraceListenerTests
    {
        [Fact]
        public void TraceIsWrittenToTheLogStorageAndReadBackAfterARestart()
        {
            string directory = Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"));
            // Each listener is taken out of Trace.Listeners in a finally block, so it stops
            // receiving trace output from later code.
            var listener = AppTraceListener.Create(directory, typeof(LogStorage.LogStorage));
            try
            {
                listener.AddEntry("Disk almost full", AppTraceCategoryId.User, "Storage", null);
                // WriteLine has no category. Before saving, both this line and the user entry
                // appear among the latest traces held in memory.
                listener.WriteLine("debug only");
                var latest = listener.GetLatestTraces(null, 100, null).Traces.Select(e => e.Message).ToList();
                Assert.Contains("Disk almost full", latest);
                Assert.Contains("debug only", latest);
                listener.Save();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // A new listener on the same directory reads the saved entry from the file and keeps
            // numbering after it; debug entries are kept in memory only.
            var restarted = AppTraceListener.Create(directory, typeof(LogStorage.LogStorage));
            try
            {
                // Asking for the User category alone is enough to find the saved entry, along with
                // the group it was written with.
                var history = restarted.GetHistoryTraces(new[] { AppTraceCategoryId.User }, 100, null).ToList();
                Assert.Contains(history, e => e.Message == "Disk almost full" && e.Group == "Storage");
                Assert.DoesNotContain(restarted.GetLatestTraces(null, 100, null).Traces, e => e.Message == "debug only");
                Assert.Equal(history.Max(e => e.Id), restarted.GetLatestTraceId());
            }
            finally
            {
                Trace.Listeners.Remove(restarted);
            }
        }

        [Fact]
        public void EntriesThatGoBackToAnEarlierMonthAreSavedToThatMonth()
        {
            string directory = Path.Combine(Path.GetTempPath(), "BrideVikTests", Guid.NewGuid().ToString("N"));
            // Ids 1 to 3 get January, February and January (i == 1 picks month 2). So the third
            // entry goes back to an earlier month than the entry before it.
            var entries = new[] { "a", "b", "c" }.Select((m, i) => new AppTraceEntry { Id = i + 1, TimeStamp = new DateTime(2024, i == 1 ? 2 : 1, 10), Message = m });

            LogStorage.LogStorageFileAccess.SaveNewTraces(entries, directory);

            Assert.Equal(new[] { "a", "c" }, LogStorage.LogStorageFileAccess.LoadFile(directory, new LogStorage.LogFileNameInfo(2024, 1)).Select(e => e.Message));
            Assert.Equal(new[] { "b" }, LogStorage.LogStorageFileAccess.LoadFile(directory, new LogStorage.LogFileNameInfo(2024, 2)).Select(e => e.Message));
        }
    }
}
