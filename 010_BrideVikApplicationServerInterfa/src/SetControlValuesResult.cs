/*
 * Results of setting control values, including server access errors, bad passwords, invalid
 * requests.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum SetControlValuesResult
    {
        Success,
        Error,
        ErrorIsServerAccessError,
        InvalidControlPassword,
        InvalidRequest,
        Unclear
    }
}
