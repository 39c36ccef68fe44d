/*
 * Holds string constants naming appearance properties: background, border and foreground colors,
 * font style type and font size.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrideVik.Shared.Upgrade_1_28 {

  public static class AppearancePropertyNameConstants {
    public const string BackgroundColor = "BackgroundColor";
    public const string BorderColor = "BorderColor";
    public const string ForegroundColor = "ForegroundColor";
    public const string FontStyleType = "FontStyleType";
    public const string FontSize = "FontSize";
  } // class
}
