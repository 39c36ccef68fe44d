/*
 * Defines what every reporter receives: the exception behind the report, which may be null.
 */
using System;

namespace BrideVik.DiagnosisReport
{
   public interface IDiagnosisContext
   {
      Exception UnhandledException { get; }
   }
}
