/*
 * Saves recent trace output into the report folder when a trace listener named traceLogListener
 * exists; without that listener the reporter writes nothing. The listener is flushed first so that
 * buffered entries are included, and its latest traces go to AppTracePersistence.SaveText.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace BrideVik.DiagnosisReport
{
   public sealed class TracesReporter : IDiagnosisReporter
   {
      public void WriteReport(String directory, IDiagnosisContext context)
      {
         if (String.IsNullOrEmpty(directory))
         {
            throw new ArgumentNullException("directory");
         }

         // A missing name gives null and skips the report. A listener of another type under that
         // name makes the cast throw InvalidCastException, which DiagnosisManager traces.
         var appTraceListener = (AppTraceListener)Trace.Listeners["traceLogListener"];
         if (appTraceListener != null)
         {
            appTraceListener.Flush();

            BrideVik.SimpleAppTraceStorage.AppTracePersistence.SaveText(appTraceListener.GetLatestTraces(null, 30000, -1).Traces.ToList(), directory);
         }
      }
   }
}
