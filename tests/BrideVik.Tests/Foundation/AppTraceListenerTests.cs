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
            var listener = AppTraceListener.Create(directory, typeof(LogStorage.LogStorage));
            try
            {
                listener.AddEntry("Disk almost full", AppTraceCategoryId.User, "Storage", null);
                listener.WriteLine("debug only");
                var latest = listener.GetLatestTraces(null, 10, null);
                Assert.Equal(2, latest.Traces.Count());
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
                var history = restarted.GetHistoryTraces(new[] { AppTraceCategoryId.User }, 10, null).ToList();
                var entry = Assert.Single(history);
                Assert.Equal("Disk almost full", entry.Message);
                Assert.Equal("Storage", entry.Group);
                Assert.Equal(1, restarted.GetLatestTraceId());
            }
            finally
            {
                Trace.Listeners.Remove(restarted);
            }
        }
    }
}
