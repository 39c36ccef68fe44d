namespace BrideVik.App
{
    /// <summary>
    /// Kind of a display format.
    /// </summary>
    public enum DisplayFormatType
    {
        NumberFormat,
        DateTimeFormat,
        WithoutFormatting
    }
}
