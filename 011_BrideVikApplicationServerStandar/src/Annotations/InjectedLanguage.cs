/*
 * Languages that annotations can name for injected string content.
 */
namespace BrideVik.ApplicationServer.Standard.Annotations   
{
    public enum InjectedLanguage // Resharper disable InconsistentNaming
    {
        CSS,
        HTML,
        JAVASCRIPT,
        JSON,
        XML,
    }
}
