/*
 * Builds the display and editing combo boxes for a grid column, and can bind each box's visibility
 * to a boolean property of its row. It also keeps the mouse wheel from changing the editing
 * combo's selection while its list is closed. In that case the wheel is re-raised on the combo's
 * parent, so the surrounding grid can still scroll.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BrideVik
{
    public class ExtendedDataGridComboBoxColumn
        : DataGridComboBoxColumn
    {
        #region "Properties"
        public string IsVisiblePropertyName { get; set; }
        #endregion

        #region "Methods"
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);

            // Each generated editor gets its own subscription. The handler casts the sender to
            // ComboBox, which is what the base column generates for editing.
            element.PreviewMouseWheel += Control_PreviewMouseWheel;

            ApplyVisibilityBinding(element, dataItem);

            return element;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);

            element.Margin = new Thickness(2, 0, 0, 0);
            ApplyVisibilityBinding(element, dataItem);

            return element;
        }

        void Control_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ComboBox control = (ComboBox)sender;
            // With the list open, the wheel scrolls the list as usual. With it closed, the event
            // is marked handled so the selection stays put, and a fresh MouseWheel event with the
            // same delta goes to the parent instead.
            if (!control.IsDropDownOpen)
            {
                e.Handled = true;

                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = this
                };

                FrameworkElement parent = (FrameworkElement)control.Parent;
                parent.RaiseEvent(eventArg);
            }
        }

        private void ApplyVisibilityBinding(FrameworkElement element, object dataItem)
        {
            // A null or empty name leaves Visibility unbound. The binding has no source, so it
            // reads the named property from the element's DataContext, and the converter maps true
            // to Visible and false or null to Collapsed.
            if (!string.IsNullOrEmpty(IsVisiblePropertyName))
            {
                Binding binding = new Binding(IsVisiblePropertyName)
                {
                    Mode = BindingMode.OneWay,
                    Converter = new BooleanToVisibilityConverter()
                };
                element.SetBinding(UIElement.VisibilityProperty, binding);
            }
        }
        #endregion
    }
}
