namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// A view in a main window tab that releases what it holds when the window closes.
    /// </summary>
    public interface IView
    {
        void Unload();
    }
}
