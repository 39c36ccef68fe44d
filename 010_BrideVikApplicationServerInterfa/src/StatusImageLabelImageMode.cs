/*
 * Image modes of a status image label: none, static, or dynamic icon.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum StatusImageLabelImageMode
    {
        None,
        Static,
        DynamicIcon
    }
}
