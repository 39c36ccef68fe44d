using System.Collections.Generic;
using System.Windows.Media;

namespace BrideVik.Styles
{
   /// <summary>
   /// Provides the colors and brushes of the application theme.
   /// </summary>
   public static class Theme
   {
      #region Legacy theme
      public static Color WindowBorderColor
      {
         get { return Color.FromArgb(255, 34, 34, 33); }
      }

      public static Color UnifiedEColor
      {
         get { return Color.FromArgb(255, 37, 46, 84); }
      }

      /// <summary>
      /// An alpha of 128 of 255 gives about 50 % opacity over the base color.
      /// </summary>
      public static Color HalfTransparentUnifiedEColor
      {
         get { return Color.FromArgb(128, 37, 46, 84); }
      }

      /// <summary>
      /// An alpha of 60 of 255 gives about 24 % opacity.
      /// </summary>
      public static Color LightTransparentUnifiedEColor
      {
         get { return Color.FromArgb(60, 37, 46, 84); }
      }

      public static Color Light1UnifiedEColor
      {
         get { return Color.FromArgb(255, 244, 244, 246); }
      }

      public static Brush Light1UnifiedEColorBrush
      {
         get { return GetSolidColorBrush(Light1UnifiedEColor); }
      }

      public static Color Light2UnifiedEColor
      {
         get { return Color.FromArgb(255, 233, 234, 238); }
      }

      public static Color Light3UnifiedEColor
      {
         get { return Color.FromArgb(255, 211, 213, 221); }
      }

      public static Color Light4UnifiedEColor
      {
         get { return Color.FromArgb(255, 189, 192, 203); }
      }

      public static Brush Light4UnifiedEColorBrush
      {
         get { return GetSolidColorBrush(Light4UnifiedEColor); }
      }

      /// <summary>
      /// Same ARGB value as Light4UnifiedEColor, so any brush made from either one shares the
      /// cached Light4 instance.
      /// </summary>
      public static Color Light5UnifiedEColor
      {
         get { return Color.FromArgb(255, 189, 192, 203); }
      }

      public static Color Light6UnifiedEColor
      {
         get { return Color.FromArgb(255, 167, 171, 187); }
      }

      public static Color Light7UnifiedEColor
      {
         get { return Color.FromArgb(255, 145, 150, 169); }
      }

      public static Color Light8UnifiedEColor
      {
         get { return Color.FromArgb(255, 124, 129, 152); }
      }

      /// <summary>
      /// An alias, so changing Light4UnifiedEColor also changes the header color and brush.
      /// </summary>
      public static Color HeaderColor
      {
         get { return Light4UnifiedEColor; }
      }

      public static Brush HeaderBrush
      {
         get { return GetSolidColorBrush(HeaderColor); }
      }

      public static Color ToolBoxHeaderColor
      {
         get { return Light7UnifiedEColor; }
      }

      public static Brush ToolBoxHeaderBrush
      {
         get { return GetSolidColorBrush(ToolBoxHeaderColor); }
      }

      public static Brush UnifiedEBrush
      {
         get { return GetSolidColorBrush(UnifiedEColor); }
      }

      public static Brush LightTransparentUnifiedEBrush
      {
         get { return GetSolidColorBrush(LightTransparentUnifiedEColor); }
      }

      public static Brush HalfTransparentUnifiedEBrush
      {
         get { return GetSolidColorBrush(HalfTransparentUnifiedEColor); }
      }

      public static Color WindowTitleStartColor
      {
         get { return UnifiedEColor; }
      }

      public static Color WindowTitleEndColor
      {
         get { return Color.FromArgb(255, 146, 145, 167); }
      }

      public static Color WindowSubBorderColor
      {
         get { return Color.FromArgb(255, 90, 90, 122); }
      }

      public static Color MenuStartColor
      {
         get { return Color.FromArgb(255, 210, 211, 220); }
      }

      public static Color MenuEndColor
      {
         get { return WindowTitleEndColor; }
      }

      /// <summary>
      /// FromRgb sets alpha to 255, so this equals Light7UnifiedEColor and FlowBarBackgroundColor,
      /// and brushes made from any of them share one cached instance.
      /// </summary>
      public static Color ToolbarComboBoxBackgroundColor
      {
         get { return Color.FromRgb(145, 150, 169); }
      }

      public static Color ToolbarComboBoxForegroundColor
      {
         get { return UnifiedEColor; }
      }
      #endregion

      #region eL White theme

      /// <summary>
      /// Gets color of the app background.
      /// </summary>
      public static Color AppBackgroundColor
      {
         get { return System.Windows.Media.Colors.White; }
      }

      /// <summary>
      /// Gets color of the foreground that belongs to an active selected item.
      /// </summary>
      public static Color SelectedActiveForegroundColor
      {
         get { return System.Windows.Media.Colors.White; }
      }

      /// <summary>
      /// Gets color of TitleBarHovering Background Color
      /// </summary>
      public static Color TitleBarHoveringBackgroundColor
      {
         get { return Color.FromRgb(209, 213, 225); }
      }

      /// <summary>
      /// Gets TitleBarHoveringBackgroundBrush
      /// </summary>
      public static Brush TitleBarHoveringBackgroundBrush
      {
         get { return GetSolidColorBrush(TitleBarHoveringBackgroundColor); }
      }

      /// <summary>
      /// Gets color of PaletteHeader Background Color
      /// </summary>
      public static Color PaletteHeaderBackgroundColor
      {
         get { return Color.FromRgb(189, 192, 203); }
      }

      /// <summary>
      /// Gets color of element hovering background
      /// </summary>
      public static Color ElementHoveringBackgroundColor
      {
         get { return Color.FromRgb(214, 221, 242); }
      }

      /// <summary>
      /// Gets color of foreground that belongs to an inactive selected item.
      /// </summary>
      public static Color SelectedInactiveForegroundColor
      {
         get { return System.Windows.Media.Colors.White; }
      }

      /// <summary>
      /// Gets color of background that belongs to an active selected item.
      /// </summary>
      public static Color SelectedActiveBackgroundColor
      {
         get { return Color.FromRgb(40, 92, 222); }
      }

      /// <summary>
      /// Gets color of tree view hovering row background
      /// </summary>
      public static Color HoveringRowBackgroundColor
      {
         // An alpha of 50 of 255 over the active selection blue gives about 20 % opacity.
         get { return Color.FromArgb(50, 40, 92, 222); }
      }

      /// <summary>
      /// Gets brush of tree view hovering row background
      /// </summary>
      public static Brush HoveringRowBackgroundBrush
      {
         get
         {
            return GetSolidColorBrush(HoveringRowBackgroundColor);
         }
      }

      /// <summary>
      /// Gets color of navigator row background
      /// </summary>
      public static Color ElementNavigatorRowBackgroundColor
      {
         // An alpha of 230 of 255 keeps the row slightly see-through, at about 90 % opacity.
         get { return Color.FromArgb(230, 216, 216, 224); }
      }

      /// <summary>
      /// Gets of navigator row background brush
      /// </summary>
      public static Brush ElementNavigatorRowBackgroundBrush
      {
         get
         {
            return GetSolidColorBrush(ElementNavigatorRowBackgroundColor);
         }
      }

      /// <summary>
      /// Gets color of background that belongs to an inactive selected item.
      /// </summary>
      public static Color SelectedInactiveBackgroundColor
      {
         // Same value as Light6UnifiedEColor.
         get { return Color.FromArgb(255, 167, 171, 187); }
      }

      /// <summary>
      /// Gets color of background that belongs to a hover item.
      /// </summary>
      public static Color HoveringBackgroundColor
      {
         get { return Color.FromArgb(255, 222, 224, 230); }
      }

      /// <summary>
      /// Gets color of eL FlowBar background.
      /// </summary>
      public static Color FlowBarBackgroundColor
      {
         get { return Color.FromRgb(145, 150, 169); }
      }

      /// <summary>
      /// Gets color of background of view panel title area (below document tabs).
      /// </summary>
      public static Color ViewPanelTitleBackgroundColor
      {
         get { return Color.FromRgb(203, 205, 215); }
      }

      /// <summary>
      /// Gets brush of foreground that belongs to an active selected item.
      /// </summary>
      public static Brush SelectedActiveForegroundBrush
      {
         get { return GetSolidColorBrush(SelectedActiveForegroundColor); }
      }

      /// <summary>
      /// Gets brush of foreground that belongs to an inactive selected item.
      /// </summary>
      public static Brush SelectedInactiveForegroundBrush
      {
         get { return GetSolidColorBrush(SelectedInactiveForegroundColor); }
      }

      /// <summary>
      /// Gets brush of background that belongs to an active selected item.
      /// </summary>
      public static Brush SelectedActiveBackgroundBrush
      {
         get { return GetSolidColorBrush(SelectedActiveBackgroundColor); }
      }

      /// <summary>
      /// Gets color of background that belongs to an synchronized selected item.
      /// </summary>
      public static Color SelectedSynchronizedBackgroundColor
      {
         // Keeps the RGB of the active selection and replaces only the alpha. For example, (255,
         // 40, 92, 222) becomes (128, 40, 92, 222), so this color follows any change to
         // SelectedActiveBackgroundColor.
         get { Color c = SelectedActiveBackgroundColor; return Color.FromArgb(128, c.R, c.G, c.B); }
      }

      /// <summary>
      /// Gets brush of background that belongs to an synchronized selected item.
      /// </summary>
      public static Brush SelectedSynchronizedBackgroundBrush
      {
         get { return GetSolidColorBrush(SelectedSynchronizedBackgroundColor); }
      }


      /// <summary>
      /// Gets brush of background that belongs to an inactive selected item.
      /// </summary>
      public static Brush SelectedInactiveBackgroundBrush
      {
         get { return GetSolidColorBrush(SelectedInactiveBackgroundColor); }
      }

      /// <summary>
      /// Gets brush of background of view panel title area (below document tabs).
      /// </summary>
      public static Brush ViewPanelTitleBackgroundBrush
      {
         get { return GetSolidColorBrush(ViewPanelTitleBackgroundColor); }
      }

      /// <summary>
      /// Gets brush of background that belongs to a hover item.
      /// </summary>
      public static Brush HoveringBackgroundBrush
      {
         get { return GetSolidColorBrush(HoveringBackgroundColor); }
      }

      public static Brush HoveringTreeItemBackgroundBrush
      {
         // A 20 of 255 alpha gives about 8 % opacity, which is lighter than
         // HoveringRowBackgroundColor on the same blue.
         get { return GetSolidColorBrush(Color.FromArgb(20, 40, 92, 222)); }
      }

      /// <summary>
      /// Gets color of tab selection background
      /// </summary>
      public static Brush TabSelectedBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(129, 142, 175)); }
      }

      /// <summary>
      /// Gets color of the app background.
      /// </summary>
      public static Brush AppBackgroundBrush
      {
         get { return GetSolidColorBrush(AppBackgroundColor); }
      }

      /// <summary>
      /// Gets the border color of buttons.
      /// </summary>
      public static Brush ButtonBorderBrush
      {
         get { return GetSolidColorBrush(Light8UnifiedEColor); }
      }

      /// <summary>
      /// Gets background color of tool panels.
      /// </summary>
      public static Brush ToolPanelBackgroundBrush
      {
         // ReadOnlyTextBoxBrush, TreeViewItemAlternation1Brush and EditorBackgroundBrush use the
         // same value, so all four return one shared brush.
         get { return GetSolidColorBrush(Color.FromRgb(240, 240, 243)); }
      }

      /// <summary>
      /// Gets background color of menu items in tool panels.
      /// </summary>
      public static Brush ToolPanelMenuButtonHoveringBackgroundBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(211, 211, 221)); }
      }

      /// <summary>
      /// Gets the border color of menu items in tool panels.
      /// </summary>
      public static Brush ToolPanelMenuButtonImageBorderHoveringBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(152, 155, 213)); }
      }

      /// <summary>
      /// Gets color of readonly TextBoxes.
      /// </summary>
      public static Brush ReadOnlyTextBoxBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(240, 240, 243)); }
      }

      /// <summary>
      /// Gets border color of ColorPicker and numeric controls.
      /// </summary>
      public static Brush ColorPickerBorderBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(172, 172, 172)); }
      }

      /// <summary>
      /// Gets border color of ColorPicker colors.
      /// </summary>
      public static Brush ColorPickerColorBorderBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(221, 221, 221)); }
      }

      /// <summary>
      /// Gets alternation brush of tree view items.
      /// </summary>
      public static Brush TreeViewItemAlternation0Brush
      {
         // This is the WPF system brush rather than a cached one, so it is a different instance
         // from AppBackgroundBrush even though both are white.
         get { return System.Windows.Media.Brushes.White; }
      }

      /// <summary>
      /// Gets alternation brush of tree view items.
      /// </summary>
      public static Brush TreeViewItemAlternation1Brush
      {
         get { return GetSolidColorBrush(Color.FromRgb(240, 240, 243)); }
      }

      /// <summary>
      /// Gets color of the background of editors.
      /// </summary>
      public static Brush ViewEditorBackgroundBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(158, 163, 179)); }
      }

      /// <summary>
      /// Gets color of the background of editors.
      /// </summary>
      public static Brush EditorBackgroundBrush
      {
         get { return GetSolidColorBrush(Color.FromRgb(240, 240, 243)); }
      }

      /// <summary>
      /// Gets color of selection background of TextBoxes.
      /// </summary>
      public static Brush TextBoxSelectionBackgroundBrush
      {
         // This returns the very same instance as SelectedInactiveBackgroundBrush.
         get { return SelectedInactiveBackgroundBrush; }
      }

      /// <summary>
      /// Gets color of FlowBar background.
      /// </summary>
      public static Brush FlowBarBackgroundBrush
      {
         get { return GetSolidColorBrush(FlowBarBackgroundColor); }
      }

      /// <summary>
      /// Gets common border color of WinForms controls.
      /// </summary>
      public static Brush CommonBorderBrush
      {
         // Same value as ToolPanelMenuButtonHoveringBackgroundBrush, so both return one shared
         // brush.
         get { return GetSolidColorBrush(Color.FromRgb(211, 211, 221)); }
      }

      /// <summary>
      /// Gets color of the background of the toolbar of the editor for screen objects.
      /// </summary>
      public static Color ViewEditorToolBarColor
      {
         get { return Color.FromArgb(255, 216, 216, 224); }
      }

      /// <summary>
      /// Gets color of the background of the toolbar of the editor for screen objects.
      /// </summary>
      public static Brush ViewEditorToolBarBrush
      {
         get { return GetSolidColorBrush(ViewEditorToolBarColor); }
      }

      /// <summary>
      /// Gets color of the background of the ruler.
      /// </summary>
      public static Color RulerBackgroundColor
      {
         get { return Color.FromArgb(255, 235, 235, 245); }
      }

      /// <summary>
      /// Gets color of the foreground of the ruler.
      /// </summary>
      public static Color RulerForegroundColor
      {
         // Follows UnifiedEColor, so the ruler foreground changes along with the main theme color.
         get { return Theme.UnifiedEColor; }
      }

      /// <summary>
      /// Gets color of the background of the ruler.
      /// </summary>
      public static Brush RulerBackgroundBrush
      {
         get { return GetSolidColorBrush(RulerBackgroundColor); }
      }

      /// <summary>
      /// Gets color of the foreground of the ruler.
      /// </summary>
      public static Brush RulerForegroundBrush
      {
         get { return GetSolidColorBrush(RulerForegroundColor); }
      }

      /// <summary>
      /// Gets the color of the hover frames in screen object editor.
      /// </summary>
      public static Color ItemHoverFrameColor
      {
         get { return Color.FromArgb(255, 99, 118, 179); }
      }

      /// <summary>
      /// Gets the color of the hover frames in screen object editor.
      /// </summary>
      public static Brush ItemHoverFrameBrush
      {
         get { return GetSolidColorBrush(ItemHoverFrameColor); }
      }

      /// <summary>
      /// Gets the border color of a checked quick start page button.
      /// </summary>
      public static Color QuickStartButtonSelectedColor
      {
         get { return Color.FromArgb(255, 217, 219, 232); }
      }

      /// <summary>
      /// Gets the border color of a checked quick start page button.
      /// </summary>
      public static Brush QuickStartButtonSelectedBrush
      {
         get { return GetSolidColorBrush(QuickStartButtonSelectedColor); }
      }

      /// <summary>
      /// Gets the border color of a hover quick start page button.
      /// </summary>
      public static Color QuickStartButtonBackgroundHoveringColor
      {
         get { return Color.FromRgb(189, 192, 203); }
      }

      /// <summary>
      /// Gets the border color of a hover  quick start page button.
      /// </summary>
      public static Brush QuickStartButtonBackgroundHoveringBrush
      {
         get { return GetSolidColorBrush(QuickStartButtonBackgroundHoveringColor); }
      }

      /// <summary>
      /// Gets color of the DisplayConfiguration header background.
      /// </summary>
      public static Color DisplayConfigurationHeaderBackgroundColor
      {
         get { return Color.FromArgb(255, 221, 221, 224); }
      }

      /// <summary>
      /// Gets brush of the DisplayConfiguration header background.
      /// </summary>
      public static Brush DisplayConfigurationHeaderBackgroundBrush
      {
         get { return GetSolidColorBrush(DisplayConfigurationHeaderBackgroundColor); }
      }

      /// <summary>
      /// Gets color of the DisplayConfiguration background.
      /// </summary>
      public static Color DisplayConfigurationBackgroundColor
      {
         get { return Color.FromArgb(255, 212, 213, 219); }
      }

      /// <summary>
      /// Gets the color of the DisplayConfiguration border.
      /// </summary>
      public static Brush DisplayConfigurationBorderBrush
      {
         // Reads DisplayConfigurationBorderColor, which is declared below. This is fine because it
         // is a property and not a field initializer.
         get { return GetSolidColorBrush(DisplayConfigurationBorderColor); }
      }

      /// <summary>
      /// Gets color of the DisplayConfiguration border.
      /// </summary>
      public static Color DisplayConfigurationBorderColor
      {
         get { return Color.FromArgb(255, 176, 185, 203); }
      }

      /// <summary>
      /// Gets brush of the DisplayConfiguration background.
      /// </summary>
      public static Brush DisplayConfigurationBackgroundBrush
      {
         get { return GetSolidColorBrush(DisplayConfigurationBackgroundColor); }
      }

      /// <summary>
      /// Gets color of the DisplayConfiguration selected row background.
      /// </summary>
      public static Color DisplayConfigurationSelectedRowBackgroundColor
      {
         get { return Color.FromArgb(255, 222, 226, 237); }
      }

      /// <summary>
      /// Gets brush of the DisplayConfiguration selected row background.
      /// </summary>
      public static Brush DisplayConfigurationSelectedRowBackgroundBrush
      {
         get { return GetSolidColorBrush(DisplayConfigurationSelectedRowBackgroundColor); }
      }

      /// <summary>
      /// Get unchecked toolbar button background
      /// </summary>
      public static Color UncheckedToolBarButtonBackgroundColor
      {
         get { return Color.FromArgb(255, 224, 229, 255); }
      }

      /// <summary>
      /// Get unchecked toolbar button background.
      /// </summary>
      public static Brush UncheckedToolBarButtonBackgroundBrush
      {
         get { return GetSolidColorBrush(UncheckedToolBarButtonBackgroundColor); }
      }

      /// <summary>
      /// Gets a solid color brush for the specified color.
      /// </summary>
      /// <param name="color">The color of the brush.</param>
      private static Brush GetSolidColorBrush(Color color)
      {
         // The cache is static and can be reached from any thread, so the check and the add must
         // be one atomic step. Without the lock, two threads could both miss the lookup, and the
         // second Add would throw on the duplicate key.
         lock (m_FrozenBrushes)
         {
            SolidColorBrush brush;

            if (!m_FrozenBrushes.TryGetValue(color, out brush))
            {
               brush = new SolidColorBrush(color);
               // Frozen before it is cached or returned, so no caller ever sees a brush that can
               // still change.
               brush.Freeze();
              m_FrozenBrushes.Add(color, brush);
            }

            return brush;
         }
      }



      /// <summary>
      /// Filled lazily and never cleared, so it grows by one entry per distinct color ever
      /// requested.
      /// </summary>
      private static readonly Dictionary<Color, SolidColorBrush> m_FrozenBrushes = new Dictionary<Color, SolidColorBrush>();

      #endregion
   }
}
