/*
 * Writes a plain-text snapshot of the machine into the report folder as CommonStates.txt. The
 * snapshot holds the current time, the operating system description, the running runtime and the
 * installed framework entries, all gathered through SystemUtilities. DiagnosisManager creates the
 * reporter through its parameterless constructor and calls WriteReport once per report run.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace BrideVik.DiagnosisReport
{
   public sealed class CommonStatesReporter : IDiagnosisReporter
   {
      public CommonStatesReporter()
      {
      }

      //********************************************************************
      public void WriteReport(String directory, IDiagnosisContext context)
      {
         // An empty folder throws here; DiagnosisManager traces the exception and moves on to the
         // next reporter.
         if (String.IsNullOrEmpty(directory))
         {
            throw new ArgumentNullException("directory");
         }

         StringBuilder diagnosisString = new StringBuilder();
         // Invariant culture keeps the date format the same whatever the user's regional settings.
         diagnosisString.AppendLine("Date: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
         try
         {
            diagnosisString.AppendLine("Operating system: " + SystemUtilities.GetOperatingSystemInfo());
            diagnosisString.AppendLine("Executing CLR: " + SystemUtilities.GetRunningDotNetApplicationInfo());
            diagnosisString.AppendLine("Installed .NET components:");
            diagnosisString.AppendLine(SystemUtilities.GetInstalledDotNetFrameworkInfo());
         }
         catch (Exception)
         {
            // Lines appended before the failing call stay in the report, and this note follows
            // them without a line break.
            diagnosisString.Append("Cannot read system info");
         }

         SharedUtilities.WriteContentToFile(diagnosisString.ToString(), directory, "CommonStates.txt");
      }
      //********************************************************************
   }
}
