/*
 * Keeps the list of concrete layout element description types in one place, so every known-type
 * list built from it names the same types.
 */
using System;

namespace BrideVik.ApplicationServer.Interfaces
{
  public static class DescriptionUtilities
  {
    /// <summary>
    /// The element types that may stand in an ILayoutPanelElementDescription array; the views, view
    /// frames and control panels name them as known types for the serializer.
    /// </summary>
    public static Type[] GetKnownLayoutElementTypes()
    {
      // A new array of 25 types is built on each call, so a caller that changes its copy affects
      // no other caller. A new description type is accepted in such arrays only after it is added
      // here. The order does not matter for known-type use.
      return new Type[]
      {
        typeof(StatusControlElementDescription),
        typeof(StatusDisplayElementDescription),
        typeof(StatusButtonElementDescription),
        typeof(StatusImageElementDescription),
        typeof(StatusHyperlinkElementDescription),
        typeof(StatusTemplateElementDescription),
        typeof(StatusImageLabelElementDescription),
        typeof(StatusCameraElementDescription),
        typeof(StatusShapeElementDescription),
        typeof(LanguageSwitcherElementDescription),
        typeof(ScanButtonElementDescription),
        typeof(SimpleSystemButtonElementDescription),
        typeof(LoginButtonElementDescription),
        typeof(ViewPlaceHolderElementDescription),
        typeof(ViewReferenceDescription),
        typeof(LayoutPanelDescription),
        typeof(StatusControlPanelDescription),
        typeof(StatusDisplayPanelDescription),
        typeof(StatusButtonPanelDescription),
        typeof(ImagePanelDescription),
        typeof(RecipeTablePanelDescription),
        typeof(UserTablePanelDescription),
        typeof(MessageListPanelDescription),
        typeof(MessageStatusElementDescription),
        typeof(ChartPanelDescription),
      };
    }
  }
}
