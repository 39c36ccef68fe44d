namespace BrideVik.App.Charting
{
    /// <summary>
    /// What a drawable chart needs to know from the renderer that draws it.
    /// </summary>
    public interface IRendererInfo
    {
        /// <summary>
        /// Measures a text in render units.
        /// </summary>
        TextExtentInfo GetTextExtent(string text, bool isBold);

        /// <summary>
        /// Converts device-independent (Xamarin Forms/Maui) units to render units.
        /// </summary>
        double ConvertToRenderExtent(double xamarinFormsDpUnit);

        /// <summary>
        /// Converts render units to device-independent (Xamarin Forms/Maui) units.
        /// </summary>
        double ConvertToXamarinFormsExtent(double rendererUnit);
    }
}
