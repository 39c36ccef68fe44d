/*
 * Read outcome shown in diagnosis; None is zero.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum DiagnosisReadState
    {
        None = 0,
        ReadingWithSuccess = 1,
        ReadingWithErrors = 2,
    }
}
