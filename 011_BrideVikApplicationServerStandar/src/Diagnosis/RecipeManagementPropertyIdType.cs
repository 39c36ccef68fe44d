/*
 * Recipe management diagnosis has only a general last error text.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum RecipeManagementPropertyIdType
    {
        GeneralLastErrorText,
    }
}
