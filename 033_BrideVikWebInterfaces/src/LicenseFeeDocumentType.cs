/*
 * Names the two kinds of license fee document, which match the Invoice and Quotation subclasses of
 * LicenseFeeBase.
 */
namespace BrideVik.Web.Interfaces
{
    public enum LicenseFeeDocumentType
    {
        Invoice = 0,
        Quotation = 1
    }
}
