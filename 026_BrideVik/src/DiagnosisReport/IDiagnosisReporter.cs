/*
 * Contract for writing a diagnosis report into a given directory from a diagnosis context.
 */
namespace BrideVik.DiagnosisReport {
    public interface IDiagnosisReporter {
        void WriteReport(string directory, IDiagnosisContext context);
    }
}
