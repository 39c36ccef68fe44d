using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrideVik
{
    public class ExtendedDataGridTemplateColumn
        : DataGridTemplateColumn
    {
        #region "Properties"
        public string IsVisiblePropertyName { get; set; }
        #endregion

        #region "Methods"
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);

            ApplyBinding(element, dataItem);

            return element;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);

            ApplyBinding(element, dataItem);

            return element;
        }

        /// <summary>
        /// Display and editing elements get the same binding, whose source is the row item taken
        /// from the DataContext. False collapses the element, and an empty name changes nothing.
        /// </summary>
        private void ApplyBinding(FrameworkElement element, object dataItem)
        {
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
