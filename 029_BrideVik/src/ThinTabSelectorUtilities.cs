/*
 * Copies a ThinTabButtonStyle onto a tab button's parts: the background to the Border, and
 * foreground, size, bold or normal weight, italic or normal style and font family to the
 * TextBlock.
 */
using System.Windows.Controls;

namespace BrideVik
{
  internal static class ThinTabSelectorUtilities
  {
    public static void ApplyButtonStyle(Border border, TextBlock textBlock, ThinTabButtonStyle buttonStyle)
    {
      border.Background = buttonStyle.Background;
      textBlock.Foreground = buttonStyle.Foreground;
      textBlock.FontSize = buttonStyle.FontSize;
      textBlock.FontWeight = buttonStyle.IsBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
      textBlock.FontStyle = buttonStyle.IsItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
      // A null FontFamily leaves the TextBlock's current family in place rather than clearing it.
      if (buttonStyle.FontFamily != null)
      {
        textBlock.FontFamily = buttonStyle.FontFamily;
      }
    }
  }
}
