/*
 * Turns the combo box drop-down into a read-only data grid whose columns come from the Columns
 * collection; the grid is built the first time the list opens and placed into the template's
 * drop-down border. Each opening copies the items into the grid, raises RestoreSettingsRequested,
 * matches the grid selection to SelectedItem and focuses it, and hooks the window's
 * PreviewMouseDown so presses outside close the popup. A cell click or Enter marks the grid
 * selection for take-over. Closing then copies that selection into SelectedItem, raises
 * SaveSettingsRequested, calls ClearFilters on the grid and unhooks the window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace BrideVik
{
    [DefaultProperty("Columns")]
    [ContentProperty("Columns")]
    public class ExtendedMultipleColumnsComboBox : ExtendedComboBox
    {
        /// <summary>
        /// Points the default style key at this type, so the control's look comes from a style for
        /// this type. The code below looks up PART_Popup, PART_DropDownBorder and DropDownToggle by
        /// name. Missing parts are skipped, but without PART_DropDownBorder the grid is never
        /// placed on screen.
        /// </summary>
        static ExtendedMultipleColumnsComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedMultipleColumnsComboBox), new FrameworkPropertyMetadata(typeof(ExtendedMultipleColumnsComboBox)));
        }

        /// <summary>
        /// Created on first read, which lets XAML children become columns through ContentProperty.
        /// The columns are added to the popup grid only when that grid is first built, so columns
        /// added after the first opening are not shown.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<DataGridTextColumn> Columns
        {
            get
            {
                if (m_Columns == null)
                {
                    m_Columns = new ObservableCollection<DataGridTextColumn>();
                }
                return m_Columns;
            }
        }

        /// <summary>
        /// RestoreSettingsRequested is raised during an opening before the selection is
        /// synchronized. SaveSettingsRequested is raised on every closing and whenever the grid
        /// reports SettingsChanged. Handlers can reach the grid through the DataGrid property.
        /// </summary>
        public event EventHandler RestoreSettingsRequested;
        public event EventHandler SaveSettingsRequested;

        protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!this.IsDropDownOpen)
            {
                e.Handled = true;

                var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = this;
                (this.Parent as FrameworkElement)?.RaiseEvent(eventArg);
            }
        }


        private void popupDataGrid_SettingsChanged(object sender, EventArgs e)
        {
            if (this.SaveSettingsRequested != null)
            {
                this.SaveSettingsRequested(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Walks up the visual tree from the pressed element until it meets a cell or a column
        /// header. A header click, which sorts the grid, leaves the popup open. A cell click closes
        /// the popup and sets m_TakeOverValue, so OnDropDownClosed copies the grid selection into
        /// SelectedItem.
        /// </summary>
        private void popupDataGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while (dep != null && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }

                if (dep is DataGridCell)
                {
                    e.Handled = true;
                    this.IsDropDownOpen = false;
                    this.m_TakeOverValue = true;
                }
            }
        }

        /// <summary>
        /// Enter on a cell commits the same way as a cell click, but only when the grid has a
        /// selected row; other keys keep their normal grid behaviour.
        /// </summary>
        private void popupDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (m_PopupDataGrid.SelectedItem != null)
            {
                if (e.OriginalSource is DataGridCell && e.Key == Key.Return)
                {
                    this.IsDropDownOpen = false;
                    this.m_TakeOverValue = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// While the drop-down is open, a selection change made on the combo box is mirrored into
        /// the grid, which scrolls to it. Before the first opening the grid does not exist yet, and
        /// nothing happens.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (this.m_PopupDataGrid == null)
            {
                return;
            }

            if (!DesignerProperties.GetIsInDesignMode(this) && IsDropDownOpen)
            {
                m_PopupDataGrid.SelectedItem = this.SelectedItem;
                if (m_PopupDataGrid.SelectedItem != null)
                {
                    m_PopupDataGrid.ScrollIntoView(m_PopupDataGrid.SelectedItem);
                }
            }
        }

        /// <summary>
        /// A focused IValueInputBox gets the chance to apply its value through TryApplyValue before
        /// the combo box handles the press.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            IValueInputBox input = Keyboard.FocusedElement as IValueInputBox;
            if (input != null)
            {
                input.TryApplyValue();
            }

            base.OnPreviewMouseDown(e);
        }

        ObservableCollection<DataGridTextColumn> m_Columns;
        ExtendedDataGrid m_PopupDataGrid;
        /// <summary>
        /// True only after a cell click or Enter during the current opening; it decides whether
        /// closing changes SelectedItem.
        /// </summary>
        bool m_TakeOverValue;
        /// <summary>
        /// Set once an opening has been handled and cleared on closing, so the setup block in
        /// OnDropDownOpened runs once per opening.
        /// </summary>
        bool m_Open;
        /// <summary>
        /// The window whose PreviewMouseDown is hooked while the list is open; it is kept so
        /// closing can unhook the same instance.
        /// </summary>
        Window m_RootWindow;

        protected override void OnDropDownOpened(EventArgs e)
        {
            // The grid must exist before base.OnDropDownOpened raises DropDownOpened, so handlers
            // of that event can already reach it through DataGrid.
            EnsureDataGridInitialized();

            base.OnDropDownOpened(e);

            //we only want to subscribe the click event once not each time the dropdown is opened
            if (!m_Open)
            {
                m_RootWindow = Window.GetWindow(this);
                if (m_RootWindow != null)
                {
                    m_RootWindow.PreviewMouseDown += new MouseButtonEventHandler(wnd_PreviewMouseDown);
                }
                
                this.m_TakeOverValue = false;

                if (this.ItemsSource == null)
                {
                    this.m_PopupDataGrid.ItemsSource = null;
                }
                else
                {
                    // The grid gets an array snapshot of the items, so it sorts its own copy
                    // without touching the combo box's view. Items added to the source while the
                    // list is open do not appear until the next opening.
                    this.m_PopupDataGrid.ItemsSource = this.ItemsSource.Cast<object>().ToArray();
                }

                //Settings required?
                if (RestoreSettingsRequested != null)
                {
                    RestoreSettingsRequested(this, System.EventArgs.Empty);
                }

                m_PopupDataGrid.SelectedItem = this.SelectedItem;
                if (m_PopupDataGrid.SelectedItem != null)
                {
                    m_PopupDataGrid.ScrollIntoView(m_PopupDataGrid.SelectedItem);
                }

                // The focus step runs after the current opening has been processed, once row
                // containers can be looked up. The selected row's first cell gets focus, or the
                // grid itself does when nothing is selected or the cell is not found.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataGridCell cell = null;
                    if (m_PopupDataGrid.SelectedIndex >= 0)
                    {
                        cell = DataGridHelper.GetCell(m_PopupDataGrid, m_PopupDataGrid.SelectedIndex, 0);
                    }
                    if (cell == null)
                    {
                        m_PopupDataGrid.Focus();
                    }
                    else
                    {
                        cell.Focus();
                    }
                }));

                m_Open = true;
            }
        }

        /// <summary>
        /// Window-wide handler, active while the list is open. A press on the toggle button is
        /// ignored and left to the button's own toggling. A press outside the drop-down border
        /// closes the popup and is marked handled, so it does not reach the pressed control. For
        /// example, with a 300 by 400 border, a press at (-5, 20) relative to it is outside and
        /// closes the popup, while (10, 20) is inside and passes through.
        /// </summary>
        void wnd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var popup = this.Template.FindName("PART_Popup", this) as System.Windows.Controls.Primitives.Popup;
            var border = this.Template.FindName("PART_DropDownBorder", this) as Border;

            var toggleButton = this.Template.FindName("DropDownToggle", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (toggleButton != null)
            {
                Point point = e.GetPosition(toggleButton);
                Rect rect = new Rect(0, 0, toggleButton.ActualWidth, toggleButton.ActualHeight);
                if (rect.Contains(point))
                {
                    return;
                }
            }

            if(popup != null && border != null)
            {
                if (popup.IsOpen)
                {
                    Point pointOnBorderTGroupBox = e.GetPosition(border);
                    Rect rectBorder = new Rect(0.0, 0.0, border.ActualWidth, border.ActualHeight);
                    if (!rectBorder.Contains(pointOnBorderTGroupBox))
                    {
                        e.Handled = true;
                        popup.IsOpen = false;
                    }
                }

            }
        }

        /// <summary>
        /// Null until the drop-down has been opened once.
        /// </summary>
        public ExtendedDataGrid DataGrid
        {
            get { return this.m_PopupDataGrid; }
        }

        /// <summary>
        /// The grid selection becomes SelectedItem only when m_TakeOverValue was set by a cell
        /// click or Enter. Browsing rows and then pressing elsewhere therefore leaves SelectedItem
        /// unchanged. This relies on OnDropDownOpened having built the grid first.
        /// </summary>
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);

            this.m_Open = false;

            ExtendedDataGrid dataGrid = this.m_PopupDataGrid;
            if (dataGrid.SelectedItem != null && this.m_TakeOverValue)
            {
                this.SelectedItem = dataGrid.SelectedItem;
            }

            if (this.SaveSettingsRequested != null)
            {
                this.SaveSettingsRequested(this, System.EventArgs.Empty);
            }

            dataGrid.ClearFilters();

            if (this.m_RootWindow != null)
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                this.m_RootWindow.PreviewMouseDown -= new MouseButtonEventHandler(wnd_PreviewMouseDown);
                this.m_RootWindow = null;
            }
        }

        /// <summary>
        /// Builds the grid once, on the first opening. It has a fixed height of 400, is read-only,
        /// allows user sorting but not column reordering, and is not synchronized with the current
        /// item, so only the code above drives its selection. The template must already be applied,
        /// because the border is looked up in it. An element of that name that is not a Border
        /// makes the cast throw.
        /// </summary>
        void EnsureDataGridInitialized()
        {
            if (this.m_PopupDataGrid == null)
            {
                this.m_PopupDataGrid = new ExtendedDataGrid();
                this.m_PopupDataGrid.Height = 400;
                this.m_PopupDataGrid.Background = System.Windows.Media.Brushes.White;
                this.m_PopupDataGrid.AutoGenerateColumns = false;
                this.m_PopupDataGrid.IsReadOnly = true;
                this.m_PopupDataGrid.IsSynchronizedWithCurrentItem = false;
                this.m_PopupDataGrid.DisplayMemberPath = this.DisplayMemberPath;
                this.m_PopupDataGrid.Focusable = true;
                this.m_PopupDataGrid.CanUserReorderColumns = false;
                this.m_PopupDataGrid.CanUserSortColumns = true;
                this.m_PopupDataGrid.UseFilter = true;

                // m_Columns is non-null only once the Columns getter has run, and the mouse, key
                // and settings handlers are attached in this same branch.
                if (this.m_Columns != null)
                {
                    for (int i = 0; i < this.m_Columns.Count; i++)
                    {
                        this.m_PopupDataGrid.Columns.Add(this.m_Columns[i]);
                    }
                    m_PopupDataGrid.MouseUp += new MouseButtonEventHandler(popupDataGrid_MouseUp);
                    m_PopupDataGrid.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(popupDataGrid_PreviewKeyDown);
                    m_PopupDataGrid.SettingsChanged += new System.EventHandler(popupDataGrid_SettingsChanged);
                }

                var dropDownBorder = (Border)this.Template.FindName("PART_DropDownBorder", this);
                if (dropDownBorder != null)
                {
                    dropDownBorder.Child = this.m_PopupDataGrid;
                }
            }
        }
    }
}
