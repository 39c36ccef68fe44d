/*
 * Kinds of root diagnosis objects; ExtendedFunctions is the root that trigger errors are written
 * to.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum DiagnosisObjectType
    {
        None,
        EndPoint,
        OperatorDevice,
        OverallDataPointRecording,
        MessageSystem,
        ExtendedFunctions,
        DataPointRecording,
        RecipeManagement,
    }
}
