/*
 * The toggle form of the toolbar button: a 40 by 40 ToggleButton whose Bitmap content follows the
 * Source property through OnSourceChanged, and whose opacity drops to 0.25 while it is disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace BrideVik
{
    public class ToolBarToggleButton : ToggleButton
    {
        public BitmapSource Source
        {
            get { return (BitmapSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        private readonly Bitmap m_Bitmap = new Bitmap();

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(BitmapSource),
            typeof(ToolBarToggleButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure, OnSourceChanged)
        );

        public ToolBarToggleButton()
        {
            Content = m_Bitmap;
            Focusable = false;
            // FindResource throws if the toolbar toggle style key cannot be resolved, so
            // construction fails instead of keeping the default look.
            Style = (Style)FindResource(ToolBar.ToggleButtonStyleKey);

            Width = 40;
            Height = 40;

            // Called once here because IsEnabledChanged fires only on later changes, so a button
            // created disabled would otherwise stay fully opaque.
            UpdateOpacity();

            IsEnabledChanged += (sender, args) => UpdateOpacity();
        }

        void UpdateOpacity()
        {
            if (IsEnabled)
            {
                Opacity = 1;
            }
            else
            {
                Opacity = 0.25;
            }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToolBarToggleButton)d;
            button.m_Bitmap.Source = button.Source;
        }
    }
}
