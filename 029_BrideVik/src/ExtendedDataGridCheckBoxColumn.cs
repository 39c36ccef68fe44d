/*
 * A DataGrid check box column that centres its cell check boxes, defaults to an 80-pixel editable
 * width, and puts a CheckBoxColumnHeaderPanel in its header for checking all rows at once. Two
 * dependency properties let the header panel, which binds to them, hide its label or its check
 * box. When IsVisiblePropertyName is set, each generated cell element binds its Visibility to that
 * boolean property of the row item.
 */
using BrideVik._DataGrid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Binding = System.Windows.Data.Binding;

namespace BrideVik
{
    public class ExtendedDataGridCheckBoxColumn : DataGridCheckBoxColumn, IExtendedColumn
    {
        /// <summary>
        /// Name of a boolean property on the row item; empty or null leaves cell check boxes always
        /// visible.
        /// </summary>
        public string IsVisiblePropertyName { get; set; }

        /// <summary>
        /// Read by CheckBoxColumnHeaderPanel through a binding; defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty HeaderLabelVisibilityProperty = DependencyProperty.Register("HeaderLabelVisibility", typeof(Visibility), typeof(ExtendedDataGridCheckBoxColumn), new PropertyMetadata(Visibility.Visible));

        public Visibility HeaderLabelVisibility
        {
            get { return (Visibility)GetValue(HeaderLabelVisibilityProperty); }
            set { SetValue(HeaderLabelVisibilityProperty, value); }
        }
        
        /// <summary>
        /// Bound to the header panel's check box border, so Collapsed removes the select-all box
        /// while keeping the label.
        /// </summary>
        public static readonly DependencyProperty HeaderCheckBoxVisibilityProperty = DependencyProperty.Register("HeaderCheckBoxVisibility", typeof(Visibility), typeof(ExtendedDataGridCheckBoxColumn), new PropertyMetadata(Visibility.Visible));
        
        public Visibility HeaderCheckBoxVisibility
        {
            get { return (Visibility)GetValue(HeaderCheckBoxVisibilityProperty); }
            set { SetValue(HeaderCheckBoxVisibilityProperty, value); }
        }

        public bool IgnoreCustomHeaderTemplate { get; set; }

        public ExtendedDataGridCheckBoxColumn()
            : base()
        {
            IgnoreCustomHeaderTemplate = true;

            this.Width      = new DataGridLength(80);
            this.IsReadOnly = false;

            // The display and editing styles carry the same centring setters and PreviewKeyDown
            // handler, so the check box looks and reacts alike whether or not the cell is being
            // edited.
            Style elementStyle = new Style(typeof(System.Windows.Controls.CheckBox));
            elementStyle.Setters.Add(new Setter(System.Windows.Controls.CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center));
            elementStyle.Setters.Add(new Setter(System.Windows.Controls.CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center));
            EventSetter eventSetter = new EventSetter();
            eventSetter.Event = System.Windows.Controls.CheckBox.PreviewKeyDownEvent;
            eventSetter.Handler = new System.Windows.Input.KeyEventHandler(CheckBox_PreviewKeyDown);
            elementStyle.Setters.Add(eventSetter);

            Style editingElementStyle = new Style(typeof(System.Windows.Controls.CheckBox));
            editingElementStyle.Setters.Add(new Setter(System.Windows.Controls.CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center));
            editingElementStyle.Setters.Add(new Setter(System.Windows.Controls.CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center));
            EventSetter eventSetter2 = new EventSetter();
            eventSetter2.Event = System.Windows.Controls.CheckBox.PreviewKeyDownEvent;
            eventSetter2.Handler = new System.Windows.Input.KeyEventHandler(CheckBox_PreviewKeyDown);
            editingElementStyle.Setters.Add(eventSetter2);

            this.ElementStyle = elementStyle;
            this.EditingElementStyle = editingElementStyle;

            // The header template builds a new CheckBoxColumnHeaderPanel for each header, and that
            // panel finds this column itself once loaded.
            FrameworkElementFactory panelFactory   = new FrameworkElementFactory(typeof(CheckBoxColumnHeaderPanel));
            DataTemplate headerDataTemplate = new DataTemplate { VisualTree = panelFactory };

            this.HeaderTemplate = headerDataTemplate;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // The visibility binding is added after the base class builds the check box, for
            // display and editing elements alike.
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            ApplyVisibilityBinding(element, dataItem);
            return element;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            ApplyVisibilityBinding(element, dataItem);
            return element;
        }

        /// <summary>
        /// The binding has no Source, so it resolves against the element's DataContext, the row
        /// item. True maps to Visible and false to Collapsed through BooleanToVisibilityConverter.
        /// The binding is one way, so the cell never writes visibility back to the item.
        /// </summary>
        private void ApplyVisibilityBinding(FrameworkElement element, object dataItem)
        {
            if (!string.IsNullOrEmpty(IsVisiblePropertyName))
            {
                Binding binding = new Binding(IsVisiblePropertyName)
                {
                    Mode = BindingMode.OneWay,
                    Converter = new BooleanToVisibilityConverter()
                };

                element.SetBinding(FrameworkElement.VisibilityProperty, binding);
            }
        }

        void CheckBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
    }
}
