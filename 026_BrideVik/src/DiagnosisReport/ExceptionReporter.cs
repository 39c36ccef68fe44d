/*
 * Writes the exception carried by the diagnosis context to UnhandledException.txt in the report
 * folder, or a line saying that none was available. The text is a type-name heading followed by
 * AppTracer's English rendering of the exception.
 */
using System;
using System.Text;

namespace BrideVik.DiagnosisReport
{
   public sealed class ExceptionReporter : IDiagnosisReporter
   {
      public ExceptionReporter()
      {
      }

      //********************************************************************
      public void WriteReport(String directory, IDiagnosisContext context)
      {
         // An empty folder throws ArgumentNullException, which DiagnosisManager traces before
         // moving on to the next reporter.
         if (String.IsNullOrEmpty(directory))
         {
            throw new ArgumentNullException("directory");
         }

         // Unhandled exceptions
         StringBuilder exceptionString = new StringBuilder();
         // DiagnosisManager replaces a null context with one holding no exception, so on that path
         // the context itself is never null.
         if (context.UnhandledException != null)
         {
            BuildExceptionLog(exceptionString, context.UnhandledException);
         }
         else
         {
            exceptionString.AppendLine("Exception object not available");
         }

         SharedUtilities.WriteContentToFile(exceptionString.ToString(), directory, "UnhandledException.txt");
      }
      //********************************************************************

      //********************************************************************
      private static void BuildExceptionLog(StringBuilder exceptionLog, Exception exception)
      {
         if (exception != null)
         {
            exceptionLog.AppendLine();
            exceptionLog.AppendLine();
            exceptionLog.AppendLine();
            exceptionLog.AppendLine();
            
            // GetType().Name gives the short name without a namespace, for example
            // InvalidOperationException rather than System.InvalidOperationException.
            exceptionLog.Append("Exception type: " + exception.GetType().Name);
            exceptionLog.AppendLine();
            exceptionLog.AppendLine(AppTracer.GetExceptionAsEnglishString(exception));
         }
      }
      //********************************************************************
   }
}
