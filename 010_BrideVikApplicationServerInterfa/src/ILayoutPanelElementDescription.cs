namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// The members that panels (PanelBaseDescription) and layout elements
    /// (LayoutPanelElementDescription) have in common, so a layout can hold both.
    /// </summary>
    public interface ILayoutPanelElementDescription
    {
        string Id { get; set; }
        string AppearanceElementName { get; set; }
        ItemAppearanceDescription[] ItemAppearances { get; set; }
        int PositionIndex { get; set; }
        BorderDescription BorderDescription { get; set; }
        EnabledDisabledDescription EnabledDisabledDescription { get; set; }
        ScreenGroupElementDescription[] ScreenGroupElements { get; set; }
        LayoutElementDescription LayoutElementDescription { get; set; }
    }
}
