/*
 * Carries the exception behind a report run, or null when reports are made on request, to every
 * reporter.
 */
using System;

namespace BrideVik.DiagnosisReport
{
   public sealed class DefaultDiagnosisContext : IDiagnosisContext
   {
      public DefaultDiagnosisContext(Exception e)
      {
         UnhandledException = e;
      }

      public Exception UnhandledException { get; private set; }
   }
}
