/*
 * Defines a read-only, unsortable, right-aligned column whose header is a filter image and whose
 * cells can show each row item's LineNumber. The constructor fixes the layout and a shared cell
 * style. UseFilter shows or hides the header image, and IsLineNumberEnabled swaps the text binding
 * that the base text column applies to every cell it generates. Both work through dependency
 * property callbacks, so they act only when a value changes, never on the defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BrideVik._DataGrid;
using BrideVik.Styles;

namespace BrideVik
{
    public class ExtendedDataGridRowHeaderColumn
        : ExtendedDataGridTextColumn
        , IExtendedColumn
    {
        #region "Fields"
        /// <summary>
        /// Created once in the constructor and used as the column header, so the UseFilter callback
        /// can reach it directly.
        /// </summary>
        private readonly FilterImage m_FilterImage;
        #endregion

        #region "Properties"
        public bool IgnoreCustomHeaderTemplate { get; set; }

        public static readonly DependencyProperty UseFilterProperty =
           DependencyProperty.Register(
               "UseFilter",
               typeof(bool),
               typeof(ExtendedDataGridRowHeaderColumn),
                new PropertyMetadata(true, UseFilterPropertyChangedCallback));

        public bool UseFilter
        {
            get { return (bool)GetValue(UseFilterProperty); }
            set { SetValue(UseFilterProperty, value); }
        }
        #endregion

        #region "Methods"
        private static void UseFilterPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridRowHeaderColumn control = (ExtendedDataGridRowHeaderColumn)d;
            // The default of true raises no callback, so the image keeps its own initial
            // visibility until UseFilter is first changed. Setting it back to true later makes the
            // image Visible again.
            control.m_FilterImage.Visibility = control.UseFilter ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty IsLineNumberEnabledProperty =
           DependencyProperty.Register(
               "IsLineNumberEnabled",
               typeof(bool),
               typeof(ExtendedDataGridRowHeaderColumn),
                new PropertyMetadata(false, IsLineNumberEnabledPropertyChangedCallback));

        public bool IsLineNumberEnabled
        {
            get { return (bool)GetValue(IsLineNumberEnabledProperty); }
            set { SetValue(IsLineNumberEnabledProperty, value); }
        }

        private static void IsLineNumberEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridRowHeaderColumn control = (ExtendedDataGridRowHeaderColumn)d;
            control.ManageLineNumbering();
        }

        private void ManageLineNumbering()
        {
            // The path is resolved against each row item, so each row shows whatever its
            // LineNumber property holds.
            if (IsLineNumberEnabled)
            {
                Binding = new Binding("LineNumber");
            }

            else
            {
                // With a null Binding, cells generated from then on have their text binding
                // cleared and stay empty.
                Binding = null;
            }
        }

        public ExtendedDataGridRowHeaderColumn()
        {
            IgnoreCustomHeaderTemplate = true;
            IsReadOnly = true;

            m_FilterImage = new FilterImage
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 28, 0, 2),
            };

            Header = m_FilterImage;

            CanUserSort = false;
            TextAlignment = TextAlignment.Right;
            TextBlockMargin = new Thickness(2, 0, 8, 0);
            MinWidth = 25;

            SolidColorBrush backgroundBrush = new SolidColorBrush(ExtendedDataGrid.ReadOnlyCellBackgroundColor);
            // Freezing makes the brush read-only, so every cell produced by the style can share
            // this one instance.
            backgroundBrush.Freeze();

            // The new style is based on the shared cell style and adds setters that remove the
            // focus rectangle and the border. It also takes the cells out of tab navigation and
            // stretches their content over the read-only background.
            CellStyle = new Style(typeof(DataGridCell), SharedStyles.DataGridCellStyle);
            CellStyle.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
            CellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            CellStyle.Setters.Add(new Setter(KeyboardNavigation.IsTabStopProperty, false));
            CellStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            CellStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            CellStyle.Setters.Add(new Setter(Control.BackgroundProperty, backgroundBrush));
        }
        #endregion
    }
}
