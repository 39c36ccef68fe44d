using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    /// <summary>
    /// Connects a panel to the diagnosis data of one object type of the service.
    /// </summary>
    internal interface IServiceDiagnosisStateConnector
    {
        DiagnosisObjectType DiagnosisObjectType { get; }

        IMultiLanguageText DisplayObjectName { get; }
    }
}
