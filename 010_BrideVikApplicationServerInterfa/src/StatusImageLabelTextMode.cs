/*
 * Where a status image label gets its text, from none through content, ids, data points.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum StatusImageLabelTextMode
    {
        None,
        Content,
        TextId,
        PresentationText,
        StatusText,
        DataPointText,
        Differed
    }
}
