/*
 * Header content panel for ordinary columns. It takes the enclosing header's column as its
 * DataContext and binds that column's header-label attached properties into its HeaderLabel.
 * Setting the DataContext on Loaded raises DataContextChanged, which runs Reset to create the four
 * bindings.
 */
namespace BrideVik
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for ExtendedHeaderPanel.xaml
    /// </summary>
    public partial class ExtendedHeaderPanel : StackPanel
    {
        public ExtendedHeaderPanel()
        {
            InitializeComponent();

            this.DataContextChanged += ExtendedHeaderPanel_DataContextChanged;
            this.IsVisibleChanged   += ExtendedHeaderPanel_IsVisibleChanged;
            this.Loaded             += ExtendedHeaderPanel_Loaded;
        }

        void ExtendedHeaderPanel_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader headerControl = UIUtilities.FindVisualParent<DataGridColumnHeader>(this);
            // Any inherited DataContext is replaced by the column, the object that carries the
            // attached header settings.
            this.DataContext = headerControl.Column;
        }

        private void ExtendedHeaderPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        void ExtendedHeaderPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Reset();
        }

        void Reset()
        {
            // Non-column contexts leave existing bindings untouched. Unlike the check box header,
            // this panel also binds TextIdParameter, so parametrized header texts work here.
            if (this.DataContext is DataGridColumn column)
            {
                Binding b1 = new Binding { Source = column, Path = new PropertyPath(ExtendedDataGridHeaderLabel.TextIdProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalTextIdProperty, b1);

                Binding b2 = new Binding { Source = column, Path = new PropertyPath(ExtendedDataGridHeaderLabel.TextIdParameterProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalTextIdParameterProperty, b2);

                Binding b3 = new Binding { Source = column, Path = new PropertyPath(ExtendedDataGridHeaderLabel.InfoIconToolTipTextIdProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalInfoIconToolTipTextIdProperty, b3);

                Binding b4 = new Binding { Source = column, Path = new PropertyPath(ExtendedDataGridHeaderLabel.IsBoldProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalIsBoldProperty, b4);
            }
        }
    }
}
