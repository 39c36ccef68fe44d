/*
 * A small clickable image that clears a sibling filter text box. While the mouse hovers, it
 * underlines itself in a theme colour. On mouse down, it empties and focuses the text box that
 * sits first in its parent Grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for CancelFilterImage.xaml
    /// </summary>
    public partial class CancelFilterImage : UserControl
    {
        public CancelFilterImage()
            : base()
        {
            InitializeComponent();
            // Only the bottom edge gets a 1-pixel border, so a brush shows as an underline; a null
            // brush keeps it invisible until hover.
            BorderThickness = new Thickness(0, 0, 0, 1);
            BorderBrush = null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            BorderBrush = new System.Windows.Media.SolidColorBrush(ThemeManager.Instance.InactiveTitleBackgroundColor);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            BorderBrush = null;
        }
      
        private void FilterImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Parent is Grid parentGrid)
            {
                // The Grid's first child must be a TextBox; any other element makes this cast
                // throw.
                TextBox filterBox = (TextBox)parentGrid.Children[0];
                filterBox.Text = "";
                filterBox.Focus();
            }

            // Marked handled even when the parent is not a Grid, so the click does not route
            // further up.
            e.Handled = true;
        }

        private void FilterImage_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
