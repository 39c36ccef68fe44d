/*
 * A fixed 40 by 40 toolbar button that shows its image through a Bitmap element held as Content.
 * Setting the Source dependency property runs OnSourceChanged, which copies the new value into
 * that element. Changes to IsEnabled set the button's opacity, with 0.25 while disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrideVik
{
    public class ToolBarButton : Button
    {
        public BitmapSource Source
        {
            get { return (BitmapSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        /// <summary>
        /// Created once per button and kept as Content for its whole life; only its Source is
        /// replaced when the property changes.
        /// </summary>
        private readonly Bitmap m_Bitmap = new Bitmap();

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(BitmapSource),
            typeof(ToolBarButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure, OnSourceChanged)
        );

        public ToolBarButton()
        {
            Content = m_Bitmap;
            Focusable = false;
            Style = (Style)FindResource(ToolBar.ButtonStyleKey);

            Width = 40;
            Height = 40;

            // Nearest-neighbour scaling keeps pixel edges sharp rather than smoothed when the
            // image is drawn at a different size.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);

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
            var button = (ToolBarButton)d;
            button.m_Bitmap.Source = button.Source;
        }

    }


}
