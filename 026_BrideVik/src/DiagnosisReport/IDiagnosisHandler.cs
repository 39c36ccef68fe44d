/*
 * Contract for creating a diagnosis, with or without an exception, and for handling exceptions.
 */
using System;

namespace BrideVik.DiagnosisReport {
    public interface IDiagnosisHandler {
        void CreateDiagnosis(Exception e = null);
        void HandleException(Exception e);
    }
}
