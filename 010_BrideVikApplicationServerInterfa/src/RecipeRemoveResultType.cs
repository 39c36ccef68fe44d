namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeRemoveResultType
    {
        Succeeded,
        Failed
    }
}
