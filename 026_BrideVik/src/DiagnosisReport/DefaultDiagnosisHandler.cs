/*
 * Turns an unhandled exception into a report run followed by process termination. The constructor
 * builds a DiagnosisManager from the given folder and base name. CreateDiagnosis only writes
 * reports, while HandleException writes them, shows a message through the optional feedback
 * context, raises TerminateRequested and then kills the current process. A volatile flag blocks
 * re-entry, so a second fault during handling returns at once instead of reporting again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

namespace BrideVik.DiagnosisReport
{
   public sealed class DefaultDiagnosisHandler : IDiagnosisHandler
   {
      public DefaultDiagnosisHandler(IFeedbackContext feedbackContext, string reportsDirectory, String reportBaseName)
      {
         m_DiagnosisManager = new DiagnosisManager(reportsDirectory ,reportBaseName);
         m_FeedbackContext = feedbackContext;
      }

      //********************************************************************
      public void AddDiagnosisReporter(Type diagnosisReporterType)
      {
         // GetInterfaces also lists interfaces inherited from base types, so a subclass of a
         // reporter passes this check.
         if (!diagnosisReporterType.GetInterfaces().Contains(typeof(IDiagnosisReporter)))
         {
            throw new ArgumentException("diagnosisReporterType does not implement IDiagnosisReporter");
         }
         m_DiagnosisManager.AddReporter(diagnosisReporterType);
      }
      public void CreateDiagnosis(Exception e = null)
      {
         DefaultDiagnosisContext context = new DefaultDiagnosisContext(e);
         m_DiagnosisManager.CreateReports(context);
      }
      public void HandleException(Exception e)
      {
         HandleUnhandledExceptions(e);
      }
      //********************************************************************

      public event EventHandler TerminateRequested;

      //********************************************************************
      private Boolean HandleUnhandledExceptions(Object exceptionObject)
      {
         // IsDebuggerAttached returns false, so this branch runs on every call.
         if (!DiagnosisHelper.IsDebuggerAttached())
         {
            // The flag is set on the first fault and never cleared, since the finally block ends
            // the process; any later fault returns here without a second report.
            if (m_IsInHandleUnhandledExceptions)
            {
               // silent anyway
               return true;
            }
            m_IsInHandleUnhandledExceptions = true;
            // Every path from here ends in the finally block, which kills the process even when
            // reporting, showing the message or a TerminateRequested subscriber throws.
            try
            {
               // create diagnosis reports
               String errFileName = null;
               try
               {
                  DefaultDiagnosisContext context = new DefaultDiagnosisContext(exceptionObject as Exception);
                  // CreateReports returns the ZIP file name on the desktop, or null when no
                  // archive was made; the message below mentions the file only when the name is
                  // present.
                  errFileName = m_DiagnosisManager.CreateReports(context);
               }
               catch (Exception)
               {
                  // silent
               }

               // show message
               if (m_FeedbackContext != null)
               {
                  try
                  {
                     String errorMessage = "Critical error occured. The application will be closed.";
                     if (!String.IsNullOrEmpty(errFileName))
                     {
                        errorMessage += "\nThe error report has been saved on the desktop with name '" + errFileName + "'.";
                     }
                     m_FeedbackContext.ShowCriticalErrorMessage("Diagnosis report", errorMessage);
                  }
                  catch (Exception)
                  {
                     // silent
                  }
               }

               // request a termination
               if (TerminateRequested != null)
               {
                  // Subscribers run synchronously before the kill in the finally block, so any
                  // cleanup they do must finish inside the handler.
                  TerminateRequested(this, EventArgs.Empty);
               }
            }
            catch (Exception)
            {
               // silent
               return false;
            }
            finally
            {
               // let's kill the process
               Process.GetCurrentProcess().Kill();
            }

            return true;
         }

         return false;
      }
      //********************************************************************

      private readonly DiagnosisManager m_DiagnosisManager;
      /// <summary>
      /// Volatile so a fault on another thread sees the flag set by the first one.
      /// </summary>
      private volatile Boolean m_IsInHandleUnhandledExceptions;
      private readonly IFeedbackContext m_FeedbackContext;
   }
}
