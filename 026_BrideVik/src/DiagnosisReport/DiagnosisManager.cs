/*
 * Runs a list of reporter types into a fresh dated folder and packs that folder into a ZIP on the
 * desktop. Reporters are stored as types and created anew through their parameterless constructor
 * on every CreateReports call, in registration order, and each gets the same folder and context. A
 * reporter that cannot be created or that throws is written to Trace and skipped.
 * DefaultDiagnosisHandler puts the returned ZIP file name into its error message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace BrideVik.DiagnosisReport
{
   public sealed class DiagnosisManager
   {
      /// <summary>
      /// Defaults: base name "CalvaTec" and CommonApplicationData\&lt;base&gt;\DiagnosisReports. The
      /// three built-in reporters run first, in this order.
      /// </summary>
      public DiagnosisManager(string reportsDirectory, String reportBaseName)
      {
         // Defaults apply to null as well as empty arguments. The base name is settled first
         // because the default folder includes it.
         if (String.IsNullOrEmpty(reportBaseName))
         {
            reportBaseName = "CalvaTec";
         }

         if (String.IsNullOrEmpty(reportsDirectory))
         {
            // Example: base name Shop gives <CommonApplicationData>\Shop\DiagnosisReports.
            reportsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), reportBaseName, "DiagnosisReports");
         }

         m_DiagnosisReportsDirectory = reportsDirectory;
         m_ReportBaseName = reportBaseName;

         m_RegisteredDiagnosisReporters = new List<Type>();
         m_RegisteredDiagnosisReporters.Add(typeof(CommonStatesReporter));
         m_RegisteredDiagnosisReporters.Add(typeof(ExceptionReporter));
         m_RegisteredDiagnosisReporters.Add(typeof(TracesReporter));
      }

      //********************************************************************
      public void AddReporter(Type typeOfReporter)
      {
         if (typeOfReporter == null)
         {
            throw new ArgumentNullException("typeOfReporter");
         }
         // A type already in the list is ignored, so it keeps its first position. Nothing here
         // checks that the type implements IDiagnosisReporter; such a type later yields null from
         // the cast in CreateReports.
         if (!m_RegisteredDiagnosisReporters.Contains(typeOfReporter))
         {
            m_RegisteredDiagnosisReporters.Add(typeOfReporter);
         }
      }
      public void RemoveReporter(Type typeOfReporter)
      {
         if (typeOfReporter == null)
         {
            throw new ArgumentNullException("typeOfReporter");
         }
         // The three built-in reporters can be removed this way too.
         if (m_RegisteredDiagnosisReporters.Contains(typeOfReporter))
         {
            m_RegisteredDiagnosisReporters.Remove(typeOfReporter);
         }
      }

      public string GetNextErrorReportsDirectory()
      {
         // Folder names carry only the date, for example "Diag_CalvaTec_20240131"; a unique-name
         // helper adds a suffix for repeats on the same day.
         string directory = "Diag_" + m_ReportBaseName + "_" + GetDateTime();
         return SharedUtilities.GetUniquePathName(Path.Combine(m_DiagnosisReportsDirectory, directory), null, 1, true);
      }
      public String CreateReports(IDiagnosisContext context)
      {
         // The folder name is computed outside the try, so an exception from the unique-name
         // helper reaches the caller.
         String errorReportsDirectory = GetNextErrorReportsDirectory();
         
         if (context == null)
         {
            // Reporters may therefore rely on a non-null context, as ExceptionReporter does.
            context = new DefaultDiagnosisContext(null);
         }
         
         try
         {
            // create folder
            if (!Directory.Exists(errorReportsDirectory))
            {
               // CreateDirectory also creates missing parent folders, such as DiagnosisReports
               // itself on first use.
               Directory.CreateDirectory(errorReportsDirectory);
            }
            // call reporters
            foreach (Type reporterType in m_RegisteredDiagnosisReporters)
            {
               try
               {
                  IDiagnosisReporter reporter = null;

                  try
                  {
                     // The as-cast yields null for a type that does not implement
                     // IDiagnosisReporter, and that type is then traced as not found, like one
                     // that failed to construct.
                     reporter = Activator.CreateInstance(reporterType) as IDiagnosisReporter;
                  }
                  catch (Exception)
                  {
                     // silent (reporter not found -> resting assembly not deployed)
                  }

                  if (reporter != null)
                  {
                     reporter.WriteReport(errorReportsDirectory, context);

                     // dispose
                     IDisposable disposable = reporter as IDisposable;
                     // Disposable reporters are disposed right after writing, since each instance
                     // serves a single report run.
                     if (disposable != null)
                     {
                        disposable.Dispose();
                     }
                  }
                  else
                  {
                     Trace.WriteLine("Reporter '" + reporterType.ToString() + "' not found.");
                  }
               }
               catch (Exception e)
               {
                  Trace.WriteLine("Reporter '" + reporterType.ToString() + "' error: " + e.Message);
               }
            }
            // ZIP to desktop
            return CreateZipToDesktop(errorReportsDirectory);
         }
         catch (Exception)
         {
            // silent
         }
         // Reached when creating the folder throws; callers treat null as meaning no archive was
         // made.
         return null;
      }
      //********************************************************************

      //********************************************************************
      private String CreateZipToDesktop(String directory)
      {
         try
         {
            String desktopDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (!String.IsNullOrEmpty(desktopDirectory))
            {
               // create zip
               String zipName = m_ReportBaseName + "_ErrorReport_" + GetDateTime();
               // Example: base name Shop gives Shop_ErrorReport_ followed by the eight-digit date,
               // and the helper is given zip as the extension.
               String uniqueDesktopFile = SharedUtilities.GetUniquePathName(Path.Combine(desktopDirectory, zipName), "zip", 1, true);

               // create on desktop
               ZipFile.CreateFromDirectory(directory, uniqueDesktopFile);
               // Only the file name is returned, because the error message already says the file
               // is on the desktop.
               return Path.GetFileName(uniqueDesktopFile);
            }

            return null;
         }
         catch (Exception e)
         {
            Trace.WriteLine(e);
            return null;
            // silent again
         }
      }
      private String GetDateTime()
      {
         DateTime now = DateTime.Now;
         // Each part is zero-padded in invariant culture, so the result always has eight digits,
         // year then month then day, and sorts by date.
         return now.Year.ToString("0000", CultureInfo.InvariantCulture) +
            now.Month.ToString("00", CultureInfo.InvariantCulture) +
            now.Day.ToString("00", CultureInfo.InvariantCulture);
      }
      //********************************************************************

      private readonly List<Type> m_RegisteredDiagnosisReporters;
      /// <summary>
      /// Parent of the per-report folders; the ZIP goes to the desktop instead.
      /// </summary>
      private readonly String m_DiagnosisReportsDirectory;
      private readonly String m_ReportBaseName;
   }
}
