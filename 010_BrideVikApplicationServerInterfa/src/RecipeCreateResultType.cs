namespace BrideVik.ApplicationServer.Interfaces
{
    public enum RecipeCreateResultType
    {
        Succeeded,
        Failed,
        AlreadyPlaced
    }
}
