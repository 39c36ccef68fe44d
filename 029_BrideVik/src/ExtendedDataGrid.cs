/*
 * Extends the WPF DataGrid with a one-column text filter typed into the column headers, sorting
 * that keeps a header-rows sort key first and can fall back to a default sort, its own cell-edit
 * flag, and a selection that is restored after the list changes. Each ItemsSource change builds
 * the default ICollectionView into m_DataList, applies the stored or default sort, installs
 * IsMatching as its filter and subscribes weakly to its collection changes. Header templates with
 * filter TextBoxes are built on Loaded and for every column added later. Typing in one box clears
 * the others and stores the text and the box's Tag path, which IsMatching resolves through cached
 * reflection. While m_InClearFilters is set, text the grid writes into those boxes does not
 * re-filter. Pending selections go into m_RegisteredSelectItem and are applied at ApplicationIdle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BrideVik.Styles;
using BrideVik._DataGrid;

namespace BrideVik
{
    /// <summary>
    /// Filter state, sort state and the edit flag live in instance fields, so each grid keeps its
    /// own; the collection view, however, is the shared default view of the source.
    /// </summary>
    public class ExtendedDataGrid : DataGrid
    {
        /// <summary>
        /// Applied as RowHeight in the constructor; it is static, so every instance starts from the
        /// same value.
        /// </summary>
        public static readonly double DefaultRowHeight = 24;

        /// <summary>
        /// Resolves a property, plus an optional index, from an item type and a name for the
        /// filter. It is emptied on each ItemsSource change because the new items may be of other
        /// types.
        /// </summary>
        private readonly PropertyInfoCache m_PropertyCache;
        /// <summary>
        /// Created on first use; maps a dotted path to its split segments so each path is split
        /// only once. Entries are never removed.
        /// </summary>
        private Dictionary<String, String[]> m_PropertyPathes;
        /// <summary>
        /// Default collection view of the current ItemsSource, or null while there is no source;
        /// sorting, filtering and change notifications all go through it.
        /// </summary>
        private ICollectionView m_DataList;
        /// <summary>
        /// Active filter text; null or empty lets every item pass the text part of IsMatching.
        /// </summary>
        private String m_SearchValue;
        /// <summary>
        /// Path of the single filtered column, taken from the header TextBox Tag, which holds the
        /// column's SortMemberPath.
        /// </summary>
        private String m_FilterColumnPropertyPath;
        /// <summary>
        /// Item waiting to be scrolled to and selected; TrySelectAndDisplayRegisteredItem consumes
        /// it and sets it back to null.
        /// </summary>
        private object m_RegisteredSelectItem;

        /// <summary>
        /// Caller-supplied predicate checked before the text filter; an item it rejects is hidden
        /// whatever the search text.
        /// </summary>
        private Predicate<object> m_InternalFilter;
        private SolidColorBrush m_ReadOnlyOverlayBrush;
        /// <summary>
        /// True while the grid itself writes into filter TextBoxes, so TextBox_TextChanged returns
        /// before rebuilding the filter or clearing the other boxes.
        /// </summary>
        private bool m_InClearFilters;
        /// <summary>
        /// Tracks edit mode for IsEditing and for the key and mouse handlers; set in
        /// OnBeginningEdit and recomputed when an edit ends or is committed.
        /// </summary>
        private bool m_IsCellEditing;
        /// <summary>
        /// Sort requested through SetSortColumn while no view exists. The next ItemsSource change
        /// applies it ahead of DefaultSortPropertyName, and it is never cleared afterwards.
        /// </summary>
        private String m_InitialSortPropertyName;
        private ListSortDirection m_InitalSortDirection;
        /// <summary>
        /// Ensures the header templates are built only once, even if Loaded fires again.
        /// </summary>
        private bool m_IsLoaded;

        /// <summary>
        /// When false, clicking a column that is sorted descending removes its sort instead of
        /// switching it to ascending.
        /// </summary>
        public bool IsClearSortingDisabled { get; set; }

        /// <summary>
        /// When false, Add, Move and Reset changes on the data list queue a re-selection of the
        /// selected or pending item.
        /// </summary>
        public bool IsNewItemSelectionDisabled { get; set; }

        /// <summary>
        /// Read only when header templates are built (on Loaded and when a column is added), so
        /// changing it later does not rebuild headers that already exist.
        /// </summary>
        public bool UseFilter { get; set; }

        /// <summary>
        /// Used on an ItemsSource change when no sort was stored, and again when the user removes
        /// the last sort by clicking.
        /// </summary>
        public String DefaultSortPropertyName { get; set; }

        public ListSortDirection DefaultSortDirection { get; set; }

        /// <summary>
        /// Raised by RequestSaveSettings after every data-list collection change, but only while
        /// the grid is visible.
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary>
        /// Raised when CreateNewCommand runs, after any edit has been ended; the grid itself adds
        /// nothing.
        /// </summary>
        public event EventHandler<CreateNewItemRequestedEventArgs> CreateNewItemRequested;

        public event EventHandler<NotifyCollectionChangedEventArgs> DataListCollectionChanged;

        /// <summary>
        /// Raised at the end of OnItemsSourceChanged, after the view is set up, and also when the
        /// new source is null.
        /// </summary>
        public event EventHandler ItemsSourceChanged;

        public event EventHandler<CellDetailsButtonClickedEventArgs> CellDetailsButtonClicked;

        /// <summary>
        /// Sort key that SetSortDescriptions and EnsureHeaderRowsSortDescriptionAdded keep at index
        /// 0, so rows are grouped by it before any column sort. For example, with "Group" set, a
        /// click on Name yields [Group, Name].
        /// </summary>
        public String HeaderRowsSortPropertyName { get; set; }

        public ListSortDirection HeaderRowsSortDirection { get; set; }

        public static readonly DependencyProperty NewItemTextProperty =
        DependencyProperty.Register("NewItemText", typeof(string),
        typeof(ExtendedDataGrid), new PropertyMetadata(null));

        public string NewItemText
        {
            get { return (string)GetValue(NewItemTextProperty); }
            set { SetValue(NewItemTextProperty, value); }
        }

        /// <summary>
        /// When true, the change callback clears the current selection and OnSelectionChanged
        /// clears any selection made later.
        /// </summary>
        public static readonly DependencyProperty IsSelectionDisabledProperty =
            DependencyProperty.Register("IsSelectionDisabled", typeof(bool),
            typeof(ExtendedDataGrid), new PropertyMetadata(false, IsSelectionDisabledCallback));

        public bool IsSelectionDisabled
        {
            get { return (bool)GetValue(IsSelectionDisabledProperty); }
            set { SetValue(IsSelectionDisabledProperty, value); }
        }

        /// <summary>
        /// Acts only when the value becomes true; switching back to false leaves the selection
        /// empty and allows new selections.
        /// </summary>
        private static void IsSelectionDisabledCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGrid g = (ExtendedDataGrid)d;
            if (g.IsSelectionDisabled)
            {
                g.UnselectAll();
            }
        }

        public static Color ReadOnlyCellBackgroundColor
        {
            get
            {
                // A new Color is returned on every get; the instance brush below is built from it.
                return Color.FromArgb(70, 211, 214, 222);
            }
        }

        /// <summary>
        /// The brush is created once per grid and frozen, which makes it immutable and usable from
        /// any thread; later gets return the same instance.
        /// </summary>
        public SolidColorBrush ReadOnlyCellBackground
        {
            get
            {
                this.m_ReadOnlyOverlayBrush = m_ReadOnlyOverlayBrush ?? GetColor();

                return this.m_ReadOnlyOverlayBrush;

                SolidColorBrush GetColor()
                {
                    var solidColorBrush = new SolidColorBrush(ReadOnlyCellBackgroundColor);
                    solidColorBrush.Freeze();

                    return solidColorBrush;
                }
            }
        }

        /// <summary>
        /// Bound in the constructor to CreateNewCommandExecuted; as a routed command it can be
        /// raised from elements inside the grid.
        /// </summary>
        public static readonly RoutedUICommand CreateNewCommand = new RoutedUICommand("CreateNewCommand", "CreateNewCommand", typeof(ExtendedDataGrid));

        /// <summary>
        /// Sets defaults for a single-selection, full-row, non-reorderable grid that never
        /// auto-generates columns and never adds or deletes rows itself. Properties set after
        /// construction, for example in XAML, override them.
        /// </summary>
        public ExtendedDataGrid()
            : base()
        {
            this.m_PropertyCache = new PropertyInfoCache();
            this.FocusVisualStyle = null;
            this.ColumnHeaderStyle = new Style();
            this.ColumnHeaderStyle.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            this.ColumnHeaderStyle.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top));
            this.BorderBrush = Theme.CommonBorderBrush;
            this.VerticalGridLinesBrush = new SolidColorBrush(Theme.Light2UnifiedEColor);
            this.IsReadOnly = false;
            this.SelectionMode = DataGridSelectionMode.Single;
            this.SelectionUnit = DataGridSelectionUnit.FullRow;
            this.GridLinesVisibility = DataGridGridLinesVisibility.Vertical;
            this.Background = Brushes.White;
            this.RowHeight = ExtendedDataGrid.DefaultRowHeight;
            this.AutoGenerateColumns = false;
            this.CanUserAddRows = false;
            this.CanUserDeleteRows = false;
            this.HeadersVisibility = DataGridHeadersVisibility.Column;
            this.CanUserReorderColumns = false;
            this.IsSynchronizedWithCurrentItem = true;
            // AlternationCount 2 gives rows an AlternationIndex of 0 or 1, which the triggers
            // built in CreateItemContainerStyle turn into two backgrounds.
            this.AlternationCount = 2;
            this.ItemContainerStyle = CreateItemContainerStyle(withoutRowAlternation: false);
            this.CellStyle = SharedStyles.DataGridCellStyle;
            this.Loaded += this.ExtendedDataGrid_Loaded;
            this.MouseDown += this.ExtendedDataGrid_MouseDown;  // For the first selection of empty datagrid

            // Any mouse press moves keyboard focus into the grid first, so that the key handling
            // below applies to it.
            this.PreviewMouseDown += this.ExtendedDataGrid_PreviewMouseDown;

            // LoadingRow attaches the row's click handler and UnloadingRow removes it again.
            this.LoadingRow += this.ExtendedDataGrid_LoadingRow;
            this.UnloadingRow += this.ExtendedDataGrid_UnloadingRow;

            this.PreparingCellForEdit += this.ExtendedDataGrid_PreparingCellForEdit;

            this.Sorting += ExtendedDataGrid_Sorting;

            // Lets CleanUpVirtualizedItemHandler keep the new-item placeholder row from being
            // virtualized away.
            VirtualizingStackPanel.AddCleanUpVirtualizedItemHandler(this, CleanUpVirtualizedItemHandler);

            this.CommandBindings.Add(new CommandBinding(CreateNewCommand, CreateNewCommandExecuted));
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            // The flag is set before the base raises BeginningEdit.
            m_IsCellEditing = true;

            base.OnBeginningEdit(e);
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            // Read after the base has raised CellEditEnding: if a handler cancelled the end, the
            // cell stays in edit mode and the flag stays true; otherwise it becomes false.
            m_IsCellEditing = e.Cancel;
        }

        protected override void OnExecutedCommitEdit(ExecutedRoutedEventArgs e)
        {
            base.OnExecutedCommitEdit(e);
            // A commit that fails validation keeps the cell in edit mode. The command targets the
            // committed cell, which may no longer be the current one.
            DataGridCell cell = e.OriginalSource as DataGridCell ?? CurrentCell.Column?.GetCellContent(CurrentCell.Item)?.Parent as DataGridCell;
            m_IsCellEditing = cell != null && cell.IsEditing;
        }

        /// <summary>
        /// While a cell is editing, a click on something that is not inside any cell, or one on the
        /// new-item placeholder row, ends the edit. The end is queued on the dispatcher and skipped
        /// if editing has already stopped by then. Clicks whose source is itself a cell, or that
        /// were already handled, keep the edit.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (m_IsCellEditing)
            {
                if (!e.Handled)
                {
                    DataGridCell cell = e.OriginalSource as DataGridCell;
                    if (cell == null)
                    {
                        FrameworkElement fe = e.OriginalSource as FrameworkElement;
                        if (fe != null)
                        {
                            cell = UIUtilities.FindVisualParent<DataGridCell>(fe);
                            // Condition is true when no cell lies above the element or the cell
                            // belongs to the placeholder row.
                            if (cell == null || cell?.DataContext == CollectionView.NewItemPlaceholder)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (m_IsCellEditing)
                                    {
                                        TryEndEdit(this);
                                    }
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the current cell off the new-item placeholder, which is the last item: it moves to
        /// the item above. With 5 data items plus the placeholder, Items.Count is 6 and index 4 is
        /// the last real row. The move is queued and rechecked, and Count &gt; 1 requires at least
        /// one real item.
        /// </summary>
        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            if (CurrentCell.IsValid && CurrentCell.Item == CollectionView.NewItemPlaceholder)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (CurrentCell.IsValid)
                    {
                        if (CurrentCell.Item == CollectionView.NewItemPlaceholder && Items.Count > 1)
                        {
                            object item = Items[Items.Count - 2];
                            this.CurrentCell = new DataGridCellInfo(item, CurrentCell.Column);
                        }
                    }
                }));
            }
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
        }

        /// <summary>
        /// Describes a focus element: its type name, or for a cell its data-context text and edit
        /// state; null input gives null.
        /// </summary>
        private String GetName(IInputElement element)
        {
            String name = element?.GetType().Name;
            if (element is DataGridCell cell)
            {
                name = "DataGridCell: value=" + cell?.DataContext?.ToString() + String.Format("; IsEditing={0}", cell.IsEditing);
            }

            return name;
        }

        /// <summary>
        /// True when any sort description exists (including the header-rows or default sort) or
        /// search text is set; a custom filter alone does not count.
        /// </summary>
        public bool IsSortingOrFilterActive()
        {
            if (m_DataList != null)
            {
                if (m_DataList.SortDescriptions.Count > 0)
                {
                    return true;
                }

                if (!String.IsNullOrEmpty(m_SearchValue))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selects the first row and makes its first-column cell current when the first item is a
        /// real item. Otherwise, for example with an empty grid or only the placeholder, it only
        /// focuses the grid. Exceptions are traced rather than thrown.
        /// </summary>
        public void TryFocusFirstCell()
        {
            try
            {
                if (this.Items.Count > 0 && this.Columns.Count > 0 && this.Items[0] != CollectionView.NewItemPlaceholder)
                {
                    this.SelectedIndex = 0;
                    this.CurrentCell = new DataGridCellInfo(this.Items[0], this.Columns[0]);
                    this.Focus();
                }
                else
                {
                    this.Focus();
                }
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        /// <summary>
        /// Extended mode clears the SelectedItems list; every other mode sets SelectedItem to null.
        /// </summary>
        public void ClearSelection()
        {
            if (this.SelectionMode == DataGridSelectionMode.Extended)
            {
                this.SelectedItems.Clear();
            }
            else
            {
                this.SelectedItem = null;
            }
        }

        /// <summary>
        /// Replaces the selection. Extended mode selects every given item, any other mode selects
        /// only the first, and null input just clears.
        /// </summary>
        public void SelectItems(IEnumerable<object> items)
        {
            this.ClearSelection();
            if (items != null)
            {
                if (this.SelectionMode == DataGridSelectionMode.Extended)
                {
                    foreach (var item in items)
                    {
                        this.SelectedItems.Add(item);
                    }
                }
                else
                {
                    this.SelectedItem = items.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Registers the item and applies it either at once or at ApplicationIdle. The delayed path
        /// ends any edit first. A second call before idle overwrites the registration, so the first
        /// queued callback to run selects the newest item and later callbacks find nothing.
        /// </summary>
        public void SelectItem(object selectedItem, bool tryDelayed = true)
        {
            m_RegisteredSelectItem = selectedItem;
            if (tryDelayed == false)
            {
                TrySelectAndDisplayRegisteredItem();
            }
            else
            {
                TryEndEdit(this);
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(TrySelectAndDisplayRegisteredItem));
            }
        }

        /// <summary>
        /// Passing null removes the custom predicate. Assigning Filter makes the view evaluate
        /// every item again; with no view yet, the predicate takes effect when an ItemsSource is
        /// set.
        /// </summary>
        public void SetCustomFilter(Predicate<object> filter)
        {
            m_InternalFilter = filter;
            if (m_DataList != null)
            {
                m_DataList.Filter = new Predicate<object>(IsMatching);
            }
        }

        /// <summary>
        /// Re-assigns the same filter so the view runs IsMatching over every item again, for
        /// example after item values changed.
        /// </summary>
        public void RefreshInnerList()
        {
            if (m_DataList != null)
            {
                m_DataList.Filter = new Predicate<object>(IsMatching);
            }
        }

        /// <summary>
        /// Builds a new Style on each call. Alternation triggers give index 0 white and index 1 a
        /// light theme color. The mouse-over trigger comes later in the list, so it wins for
        /// hovered rows. IsMouseOverProperty is UIElement's, so it tests the row itself.
        /// </summary>
        public static Style CreateItemContainerStyle(bool withoutRowAlternation = false)
        {
            Style style = new Style();

            if (!withoutRowAlternation)
            {
                var alternatingRow0Trigger = new Trigger() { Property = ItemsControl.AlternationIndexProperty, Value = 0 };
                alternatingRow0Trigger.Setters.Add(new Setter(ContentControl.BackgroundProperty, Brushes.White));
                style.Triggers.Add(alternatingRow0Trigger);

                var alternatingRow1Trigger = new Trigger() { Property = ItemsControl.AlternationIndexProperty, Value = 1 };
                alternatingRow1Trigger.Setters.Add(new Setter(ContentControl.BackgroundProperty, new SolidColorBrush(BrideVik.Styles.Theme.Light1UnifiedEColor)));
                style.Triggers.Add(alternatingRow1Trigger);
            }

            var mouseOverTrigger = new Trigger() { Property = ExtendedDataGrid.IsMouseOverProperty, Value = true };
            var brush = Theme.HoveringRowBackgroundBrush;
            mouseOverTrigger.Setters.Add(new Setter(ContentControl.BackgroundProperty, brush));
            style.Triggers.Add(mouseOverTrigger);

            // Selection colors are set as resources of the row style, which overrides the system
            // highlight brushes for rows using it.
            AddSelectionColors(style.Resources);

            return style;
        }

        /// <summary>
        /// Each access builds a fresh style with alternation.
        /// </summary>
        public static Style DefaultItemContainerStyle
        {
            get
            {
                return CreateItemContainerStyle();
            }
        }

        /// <summary>
        /// Each access builds a fresh style without alternation; only hover and selection colors
        /// remain.
        /// </summary>
        public static Style DefaultItemContainerStyleWithoutRowAlternation
        {
            get
            {
                return CreateItemContainerStyle(true);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // The clear is queued so it runs after the selection change completes. Clearing raises
            // SelectionChanged again, and the next queued clear finds nothing to remove.
            if (IsSelectionDisabled)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (this.SelectionMode == DataGridSelectionMode.Extended)
                    {
                        if (this.SelectedItems.Count > 0)
                            this.SelectedItems.Clear();
                    }
                    else
                        this.SelectedItem = null;
                }));
            }
        }

        /// <summary>
        /// Escape queues CancelEdit to run after the grid handles the key. Outside editing, Delete
        /// from within a data row and Ctrl+C become ApplicationCommands aimed at the parent
        /// element, so the host decides what happens. While editing, Enter without modifiers is
        /// handled below.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Dispatcher.BeginInvoke(new Action(() => CancelEdit()));
            }

            if (!this.IsEditing())
            {
                // IsKeyEventFromDataRow keeps Delete typed in a header filter box from reaching
                // the delete command.
                if (e.Key == Key.Delete && this.IsKeyEventFromDataRow(e))
                {
                    if (ApplicationCommands.Delete.CanExecute(null, this.Parent as IInputElement))
                    {
                        ApplicationCommands.Delete.Execute(null, this.Parent as IInputElement);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.C && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    if (ApplicationCommands.Copy.CanExecute(null, this.Parent as IInputElement))
                    {
                        ApplicationCommands.Copy.Execute(null, this.Parent as IInputElement);
                        e.Handled = true;
                    }
                }
            }
            else
            {
                // Enter in a valid ExtendedTextBox commits, queues a cancel to leave edit mode,
                // and marks the key handled so the base does not move to the next row. Enter in
                // any other TextBox falls through to the base. Enter from a non-TextBox element
                // queues a cancel and skips the base handling.
                if (e.Key == Key.Return && this.IsEditing() && !ExtendedTextBox.AreEnterKeyModifiersActive() && e.OriginalSource is UIElement source)
                {
                    if (source is TextBox textBox)
                    {
                        var extendedTextBox = textBox as ExtendedTextBox;
                        if (extendedTextBox != null && extendedTextBox.IsValid())
                        {
                            CommitEdit();
                            this.Dispatcher.BeginInvoke(new Action(() => CancelEdit()));
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => CancelEdit()));
                        return;
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Gives the grid keyboard focus before the right-click is processed when focus was
            // elsewhere.
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }

            base.OnPreviewMouseRightButtonDown(e);
        }

        /// <summary>
        /// ContainerFromElement returns the row that contains the key's source element, so the
        /// result is true only for keys coming from inside a data row and not from headers or
        /// filter boxes.
        /// </summary>
        private bool IsKeyEventFromDataRow(KeyEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source == null)
            {
                return false;
            }

            DataGridRow row = ItemsControl.ContainerFromElement(this, source) as DataGridRow;
            if (row != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attached per row in LoadingRow. Left presses on the placeholder row are swallowed so it
        /// never gets selected; in full-row mode a press on any other row makes it the only
        /// selected row.
        /// </summary>
        private void Row_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            if (row.DataContext == CollectionView.NewItemPlaceholder)
            {
                e.Handled = true;
            }
            else
            {
                if (this.SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    this.ClearSelection();
                    row.IsSelected = true;
                }
            }
        }

        private void ExtendedDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.MouseLeftButtonDown += this.Row_MouseDown;

            // The placeholder row gets the shared placeholder template in place of normal cells.
            if (e.Row.Item == CollectionView.NewItemPlaceholder)
            {
                var style = new Style();
                style.Setters.Add(new Setter(ContentControl.TemplateProperty, SharedStyles.NewItemPlaceHolderTemplate));
                e.Row.Style = style;
            }
        }

        private void ExtendedDataGrid_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.MouseLeftButtonDown -= this.Row_MouseDown;
        }

        /// <summary>
        /// Attached to each header StackPanel: a header click while a cell holds keyboard focus
        /// moves focus back to the grid.
        /// </summary>
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Keyboard.FocusedElement != null)
            {
                if (Keyboard.FocusedElement is DataGridCell)
                {
                    this.Focus();
                }
            }
        }

        /// <summary>
        /// The first loop stops at a cell or a column header; the second looks for a DataGridRow
        /// above it. Column headers have no row ancestor, so header clicks, like clicks on neither,
        /// leave dep null and select nothing.
        /// </summary>
        private void ExtendedDataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // walk up the visual tree to find a DataGridCell, and check if it was already selected, 
            // or a row header which does not provide text endpoints...
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while (dep != null && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // Find row (parent control is DataGridRow)

            while (dep != null && !(dep is DataGridRow))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            DataGridRow row = dep as DataGridRow;
            if (row != null && this.SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                row.IsSelected = true;
            }
        }

        /// <summary>
        /// Unsubscribes so this runs once, builds header templates for the existing columns unless
        /// an IExtendedColumn opts out, then watches Columns. Columns present at Loaded are covered
        /// by the loop and later ones by the handler. Only Add actions are processed.
        /// </summary>
        private void ExtendedDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.ExtendedDataGrid_Loaded;
            if (m_IsLoaded)
            {
                return;
            }

            m_IsLoaded = true;
            foreach (var column in this.Columns)
            {
                var extendedColumn = column as IExtendedColumn;
                if (extendedColumn == null || extendedColumn.IgnoreCustomHeaderTemplate == false)
                {
                    column.HeaderTemplate = this.CreateCustomHeaderTemplate(column, this.UseFilter);
                }
            }

            this.Columns.CollectionChanged += this.Columns_CollectionChanged;
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DataGridColumn column in e.NewItems)
                {
                    var extendedColumn = column as IExtendedColumn;
                    if (extendedColumn == null || extendedColumn.IgnoreCustomHeaderTemplate == false)
                    {
                        column.HeaderTemplate = this.CreateCustomHeaderTemplate(column, this.UseFilter);
                    }
                }
            }
        }

        // fix for WinXP systems, sometimes TextBox_GotFocus is triggered before ExtendedDataGrid_MouseDown, 
        // that means if you click from one filter textbox to another, the edit mode is not clearly refreshed...
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TryEndEdit(this);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Header TextBoxes are created anew whenever their header template is instantiated, so the
        /// box whose Tag matches the filtered path gets the stored text back. Setting Text raises
        /// TextChanged, which re-applies the same filter and clears the other boxes.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox content = (TextBox)sender;
            if ((String)content.Tag == this.m_FilterColumnPropertyPath)
            {
                content.Text = this.m_SearchValue;

                this.UpdateCancelFilterImageVisibility(content, !String.IsNullOrEmpty(content.Text));
            }
        }

        /// <summary>
        /// Relies on the layout built in CreateCustomHeaderTemplate: the TextBox sits in a Grid
        /// whose second child is the CancelFilterImage. The image stays visible whenever the box
        /// has text, even if isVisible is false.
        /// </summary>
        private void UpdateCancelFilterImageVisibility(TextBox textBox, bool isVisible)
        {
            if (textBox != null)
            {
                if (textBox.Parent is Grid grid)
                {
                    var cancelFilterImage = (CancelFilterImage)grid.Children[1];
                    cancelFilterImage.Visibility = isVisible || !String.IsNullOrEmpty(textBox.Text) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The old view's weak handler is removed before the base runs. The new source gets its
        /// default view, which other controls bound to the same collection share along with its
        /// sort and filter. The stored search text and custom filter carry over to the new source.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            this.m_PropertyCache.Clear();
            if (this.m_DataList != null)
            {
                CollectionChangedEventManager.RemoveHandler(this.m_DataList, new EventHandler<NotifyCollectionChangedEventArgs>(this.m_DataList_CollectionChanged));
                this.m_DataList = null;
            }

            base.OnItemsSourceChanged(oldValue, newValue);
            if (newValue != null)
            {
                this.m_DataList = CollectionViewSource.GetDefaultView(newValue);
                var sortDescription = new SortDescription();
                if (!String.IsNullOrEmpty(this.m_InitialSortPropertyName))
                {
                    sortDescription = new SortDescription(this.m_InitialSortPropertyName, this.m_InitalSortDirection);
                }
                else if (!String.IsNullOrEmpty(DefaultSortPropertyName))
                {
                    sortDescription = new SortDescription(this.DefaultSortPropertyName, this.DefaultSortDirection);
                }

                if (!String.IsNullOrEmpty(sortDescription.PropertyName))
                {
                    this.SetSortDescriptions(this.m_DataList.SortDescriptions, sortDescription);
                    // Sets the sort arrow at ApplicationIdle on the first column whose
                    // SortMemberPath equals the sort property; no column is marked if none
                    // matches.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        var column = this.GetColumnBySortProperty(sortDescription.PropertyName);
                        if (column != null)
                        {
                            column.SortDirection = sortDescription.Direction;
                        }
                    }));
                }
                // The view refuses a filter change during an AddNew or EditItem transaction, so
                // any edit is cancelled first; exceptions here are swallowed.
                try
                {
                    this.CancelEdit();
                    this.m_DataList.Filter = new Predicate<object>(this.IsMatching);
                }
                catch (Exception)
                {
                }
                // CollectionChangedEventManager holds the grid weakly, so the view does not keep
                // the grid alive.
                CollectionChangedEventManager.AddHandler(this.m_DataList, new EventHandler<NotifyCollectionChangedEventArgs>(this.m_DataList_CollectionChanged));
            }

            if (ItemsSourceChanged != null)
            {
                ItemsSourceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Virtual so subclasses can react; the handler is copied to a local before the null check.
        /// </summary>
        protected virtual void OnDataListCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = this.DataListCollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// With m_InClearFilters set, emptying each header box does not re-filter or clear the
        /// others. Headers that are not realized return null and are skipped, and only headers with
        /// exactly one TextBox are touched. The queued Refresh then re-runs IsMatching with no
        /// search text, so the custom filter still applies.
        /// </summary>
        public void ClearFilters()
        {
            this.m_InClearFilters = true;

            foreach (var column in Columns)
            {
                var columnHeader = GetColumnHeaderFromColumn(column);
                var contentList = new List<TextBox>();

                if (columnHeader != null)
                {
                    GetVisualChildCollection(columnHeader, contentList);
                    if (contentList.Count == 1)
                    {
                        contentList.First().Text = null;
                    }
                }
            }

            this.m_FilterColumnPropertyPath = null;
            this.m_SearchValue = null;

            this.m_InClearFilters = false;

            if (m_DataList != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TryEndEdit(this);
                    try
                    {
                        m_DataList.Refresh();
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Reads the visible header boxes; if several hold text, the last column wins. The name
        /// comes back from the box Name through GetPropertyName, not from its Tag: "Address.City"
        /// gives "TextBoxAddress_City" and returns as "Address.City", while any underscore or
        /// bracket turns into a dot.
        /// </summary>
        public void GetFilter(out String filterName, out String filterValue)
        {
            filterName = null;
            filterValue = null;

            foreach (var column in Columns)
            {
                var columnHeader = GetColumnHeaderFromColumn(column);
                var contentList = new List<TextBox>();

                if (columnHeader != null)
                {
                    GetVisualChildCollection(columnHeader, contentList);
                    if (contentList.Count == 1)
                    {
                        TextBox textBox = contentList.First();
                        if (!string.IsNullOrEmpty(textBox.Text))
                        {
                            filterName = GetPropertyName(textBox.Name);
                            filterValue = textBox.Text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for an empty path. The filter state is stored and applied only when a view
        /// exists. The matching header box, found by its generated Name, gets the text with
        /// m_InClearFilters set, so TextChanged only updates the cancel image. Other boxes keep
        /// their text.
        /// </summary>
        public void SetFilter(string filterPropertyPath, string filterValue)
        {
            this.m_InClearFilters = true;
            if (!string.IsNullOrEmpty(filterPropertyPath) && !String.IsNullOrEmpty(filterPropertyPath))
            {
                if (this.m_DataList != null)
                {
                    this.m_FilterColumnPropertyPath = filterPropertyPath;
                    this.m_SearchValue = filterValue;

                    try
                    {
                        this.CancelEdit();
                        this.m_DataList.Filter = new Predicate<object>(this.IsMatching);
                    }
                    catch (Exception)
                    {
                    }
                }


                //Setting Filter text in column header if visible
                foreach (var column in Columns)
                {
                    var columnHeader = GetColumnHeaderFromColumn(column);
                    var contentList = new List<TextBox>();

                    if (columnHeader != null)
                    {
                        GetVisualChildCollection(columnHeader, contentList);
                        if (contentList.Count == 1)
                        {
                            TextBox textBox = contentList.First();
                            if (textBox.Name == GetTextBoxName(filterPropertyPath))
                            {
                                textBox.Text = filterValue;

                                this.UpdateCancelFilterImageVisibility(textBox, !String.IsNullOrEmpty(textBox.Text));
                                break;
                            }
                        }
                    }
                }
            }

            this.m_InClearFilters = false;
        }

        /// <summary>
        /// Returns the last sort description, which is the column or default sort because the
        /// header-rows key is kept first; with no sorts the result is null and Ascending.
        /// </summary>
        public void GetSortColumn(out String sortPropertyName, out ListSortDirection sortDirection)
        {
            sortPropertyName = null;
            sortDirection = ListSortDirection.Ascending;
            if (this.m_DataList != null)
            {
                // LastOrDefault of an empty collection gives a default SortDescription; the Any
                // check keeps that from being reported.
                var sortDescription = this.m_DataList.SortDescriptions.LastOrDefault();
                if (m_DataList.SortDescriptions.Any())
                {
                    sortPropertyName = sortDescription.PropertyName;
                    sortDirection = sortDescription.Direction;
                }
            }
        }

        /// <summary>
        /// With a view, every sort and every column arrow is cleared, then the given sort is added
        /// behind the header-rows key and its arrow goes on the first column with that
        /// SortMemberPath. An empty name leaves the data unsorted. Without a view, the values are
        /// stored for the next ItemsSource; an empty stored name lets the default sort apply
        /// instead.
        /// </summary>
        public void SetSortColumn(String sortPropertyName, ListSortDirection sortDirection)
        {
            if (this.m_DataList != null)
            {
                this.m_DataList.SortDescriptions.Clear();
                foreach (var column in this.Columns)
                {
                    column.SortDirection = null;
                }

                if (!String.IsNullOrEmpty(sortPropertyName))
                {
                    this.SetSortDescriptions(this.m_DataList.SortDescriptions, new SortDescription(sortPropertyName, sortDirection));
                    var column = this.Columns.FirstOrDefault(a => a.SortMemberPath == sortPropertyName);
                    if (column != null)
                    {
                        column.SortDirection = sortDirection;
                    }
                }
            }
            else
            {
                this.m_InitialSortPropertyName = sortPropertyName;
                this.m_InitalSortDirection = sortDirection;
            }
        }

        /// <summary>
        /// Reports the grid's own edit flag, not the base DataGrid state.
        /// </summary>
        public bool IsEditing()
        {
            return m_IsCellEditing;
        }

        internal void InvokeCellDetailsButtonClicked(DataGridColumn column)
        {
            if (this.CellDetailsButtonClicked != null)
            {
                this.CellDetailsButtonClicked(this, new CellDetailsButtonClickedEventArgs(column));
            }
        }

        #region SortAndFilter

        /// <summary>
        /// Order of checks: the custom predicate first, then empty search text lets everything
        /// pass, then list objects whose type is not Normal pass. Otherwise the property's string
        /// form must contain the search text, ignoring case under the current culture. For example,
        /// "ber" matches "Berlin" and "23" matches the number 1234. A null value is excluded.
        /// </summary>
        private bool IsMatching(Object item)
        {
            if (this.m_InternalFilter != null)
            {
                if (this.m_InternalFilter(item) == false)
                {
                    return false;
                }
            }

            if (String.IsNullOrEmpty(this.m_SearchValue))
            {
                return true;
            }

            var listObject = item as IListObject;
            if (listObject != null)
            {
                // a string value has been set, but the object is no read/write object, match it
                if (listObject.ListObjectType != ListObjectType.Normal)
                {
                    return true;
                }
            }

            // get prop value as string to search in property value
            object itemPropValue = this.GetPropertyValue(item, this.m_FilterColumnPropertyPath);

            if (itemPropValue != null)
            {
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(Convert.ToString(itemPropValue), m_SearchValue, CompareOptions.IgnoreCase) < 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ExpandoObject items are read through their dictionary with the whole path as one key,
        /// dots included. Other items use the nested walk for dotted paths or a single cached
        /// property lookup.
        /// </summary>
        private Object GetPropertyValue(Object item, String property)
        {
            if (item is ExpandoObject)
            {
                return ((IDictionary<String, Object>)item)[property];
            }
            else
            {
                if (property.Contains("."))  //Nested property?
                {
                    return GetPropertyValue(item, GetPropertyPathParts(property));
                }
                else
                {
                    return GetPropertyValueOrNull(m_PropertyCache.GetPropertyInfo(item.GetType(), property), item);
                }
            }
        }

        /// <summary>
        /// Memoizes the split so repeated filtering does not split the same path again.
        /// </summary>
        private string[] GetPropertyPathParts(string propertyPath)
        {
            if (m_PropertyPathes == null)
            {
                m_PropertyPathes = new Dictionary<String, String[]>();
            }

            String[] result;
            if (!m_PropertyPathes.TryGetValue(propertyPath, out result))
            {
                result = propertyPath.Split('.');
                m_PropertyPathes.Add(propertyPath, result);
            }
            return result;
        }

        /// <summary>
        /// Reads one segment per call and recurses with the next index. For "Address.City", index 0
        /// reads Address and index 1 reads City from it. A null value at any step ends the walk
        /// with null.
        /// </summary>
        private Object GetPropertyValue(Object item, String[] propertyPath, int? propertyIndex = null)
        {
            if (item == null)
            {
                return null;
            }

            Object result = null;
            propertyIndex = propertyIndex ?? 0;

            result = GetPropertyValueOrNull(m_PropertyCache.GetPropertyInfo(item.GetType(), propertyPath[propertyIndex.Value]), item);

            if ((propertyIndex + 1) < propertyPath.Length)
            {
                var nextIndex = propertyIndex.Value + 1;
                result = GetPropertyValue(result, propertyPath, nextIndex);
            }
            return result;
        }
        #endregion

        #region GetVisualChildren
        /// <summary>
        /// Walks the grid's whole visual tree on every call, and returns null when the column's
        /// header is not realized.
        /// </summary>
        public DataGridColumnHeader GetColumnHeaderFromColumn(DataGridColumn column)
        {
            foreach (DataGridColumnHeader columnHeader in GetVisualChildCollection<DataGridColumnHeader>(this))
            {
                if (columnHeader.Column == column)
                {
                    return columnHeader;
                }
            }
            return null;
        }

        private static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, visualCollection);
            return visualCollection;
        }

        /// <summary>
        /// Depth-first collector. A child of type T is added and its own subtree is not searched,
        /// so nested matches are skipped. Each header's single filter TextBox is found this way.
        /// </summary>
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection(child, visualCollection);
                }
            }
        }
        #endregion

        private const String m_TextBoxPrefix = "TextBox";

        /// <summary>
        /// Builds the filter box Name from the path, with '.', '[' and ']' replaced by underscores;
        /// for example "Address.City" gives "TextBoxAddress_City".
        /// </summary>
        private static String GetTextBoxName(String propertyPath)
        {
            return (m_TextBoxPrefix + propertyPath.Replace('.', '_')).Replace('[', '_').Replace(']', '_');
        }

        /// <summary>
        /// Reverses GetTextBoxName by turning every underscore into a dot and dropping the prefix.
        /// </summary>
        private static String GetPropertyName(String textBoxName)
        {
            return textBoxName.Replace('_', '.').Substring(m_TextBoxPrefix.Length);
        }

        private TContainer GetContainerFromIndex<TContainer>(Int32 index) where TContainer : DependencyObject
        {
            // ContainerFromIndex yields null for rows that are not generated, and the cast passes
            // that null through.
            return (TContainer)this.ItemContainerGenerator.ContainerFromIndex(index);
        }

        private void RequestSaveSettings()
        {
            // Hidden grids raise no SettingsChanged.
            if (!this.IsVisible)
            {
                return;
            }

            if (this.SettingsChanged != null)
            {
                this.SettingsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tries to commit the edit, then cancels, so no cell or row is left in edit mode whether
        /// or not the commit passed validation. Exceptions are swallowed.
        /// </summary>
        private static void TryEndEdit(DataGrid dataGrid)
        {
            try
            {
                if (!dataGrid.CommitEdit())
                {
                    dataGrid.CancelEdit();
                }

                dataGrid.CancelEdit();
            }
            catch (Exception)
            {
            }
        }

        private void CreateNewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var eventArgs = new CreateNewItemRequestedEventArgs();

            // Without a subscriber the command does nothing, and any edit stays open.
            if (CreateNewItemRequested != null)
            {
                TryEndEdit(this);
                CreateNewItemRequested(this, eventArgs);
            }
        }

        private void CleanUpVirtualizedItemHandler(object sender, CleanUpVirtualizedItemEventArgs e)
        {
            // Prevent new item placeholder from virtualization by enlisting our event handler
            var row = e.UIElement as DataGridRow;
            if (row != null && row.DataContext == CollectionView.NewItemPlaceholder)
            {
                // Cancelling the cleanup keeps the placeholder's row container alive.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Adding the keys to a style's resources recolors selected rows only where that style is
        /// used; a style that already holds these keys would throw on Add.
        /// </summary>
        private static void AddSelectionColors(ResourceDictionary dictionary)
        {
            dictionary.Add(SystemColors.HighlightBrushKey, new SolidColorBrush(Theme.SelectedActiveBackgroundColor));
            dictionary.Add(SystemColors.InactiveSelectionHighlightBrushKey, new SolidColorBrush(Theme.SelectedInactiveBackgroundColor));  //InactiveSelectionHighlightBrushKey must be set for 'SelectionUnit.Cell' mode
            dictionary.Add(SystemColors.InactiveSelectionHighlightTextBrushKey, new SolidColorBrush(Colors.White));  //InactiveSelectionHighlightTextBrushKey must be set for 'SelectionUnit.Cell' mode
            dictionary.Add(SystemColors.HighlightTextBrushKey, new SolidColorBrush(Colors.White));
        }

        #region Sorting
        /// <summary>
        /// The base raises Sorting, which runs ExtendedDataGrid_Sorting, and sorts by default
        /// unless that handler marks it handled. Afterwards the header-rows key is put back in
        /// front, because a plain base sort replaces every description.
        /// </summary>
        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            this.EnsureHeaderRowsSortDescriptionAdded();
        }

        /// <summary>
        /// Acts only when some sort exists, a header-rows key is set and a view exists, and it
        /// checks only index 0. For example, a click on Name leaves [Name], which becomes [Group,
        /// Name] before the refresh.
        /// </summary>
        private void EnsureHeaderRowsSortDescriptionAdded()
        {
            if (this.Items.SortDescriptions.Count > 0)
            {
                if (!String.IsNullOrEmpty(HeaderRowsSortPropertyName))
                {
                    if (m_DataList != null)
                    {
                        if (m_DataList.SortDescriptions[0].PropertyName != HeaderRowsSortPropertyName)
                        {
                            m_DataList.SortDescriptions.Insert(0, new SortDescription(HeaderRowsSortPropertyName, HeaderRowsSortDirection));  //Overworks user sorting descriptions
                            try
                            {
                                this.Items.Refresh();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clicks on a sortable column cycle none, ascending, descending and then none again. On
        /// the click after descending, that column's sort is removed, all others too unless Shift
        /// is held, and the default sort is applied if nothing is left. Marking the event handled
        /// stops the base from switching the column to ascending.
        /// </summary>
        private void ExtendedDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            var sortPropertyName = e.Column.SortMemberPath;

            if (!String.IsNullOrEmpty(sortPropertyName))
            {
                if (e.Column.SortDirection != null)
                {
                    if (e.Column.SortDirection.Value == ListSortDirection.Descending && this.IsClearSortingDisabled == false)
                    {
                        var existingSortDescription = dataGrid.Items.SortDescriptions.FirstOrDefault(a => a.PropertyName == sortPropertyName);
                        int indexOfNewSorting = -1;

                        // A missing description gives -1, and the base then sorts as usual.
                        indexOfNewSorting = dataGrid.Items.SortDescriptions.IndexOf(existingSortDescription);

                        if (indexOfNewSorting != -1)
                        {
                            e.Column.SortDirection = null;
                            dataGrid.Items.SortDescriptions.RemoveAt(indexOfNewSorting);

                            if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                                dataGrid.Items.SortDescriptions.Clear();

                            if (dataGrid.Items.SortDescriptions.Count == 0 && !string.IsNullOrEmpty(this.DefaultSortPropertyName))
                            {
                                this.SetSortDescriptions(dataGrid.Items.SortDescriptions, new SortDescription(this.DefaultSortPropertyName, this.DefaultSortDirection));
                            }
                            try
                            {
                                dataGrid.Items.Refresh();
                            }
                            catch (Exception)
                            {
                            }

                            e.Handled = true;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Always scrolls to the item. It selects the item only when it is not already selected and
        /// at most one item is selected, so a multi-selection survives. The registration is then
        /// cleared.
        /// </summary>
        private void TrySelectAndDisplayRegisteredItem()
        {
            if (this.m_RegisteredSelectItem != null)
            {
                this.ScrollIntoView(this.m_RegisteredSelectItem);

                if (!ReferenceEquals(m_RegisteredSelectItem, this.SelectedItem) && this.SelectedItems.Count <= 1)
                {
                    this.SelectedItem = m_RegisteredSelectItem;
                }

                m_RegisteredSelectItem = null;
            }
        }

        /// <summary>
        /// The cancel image is updated even for text the grid writes itself. A user edit ends cell
        /// editing, empties the other filter boxes so only one column filters, stores the text and
        /// the box's Tag path, and re-applies the filter.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            this.UpdateCancelFilterImageVisibility(textBox, !string.IsNullOrEmpty(textBox.Text));

            if (this.m_InClearFilters)
            {
                return;
            }

            if (m_DataList == null)
            {
                return;
            }

            TryEndEdit(this);
            this.ClearOtherFilters(textBox);

            m_SearchValue = ((TextBox)sender).Text;
            m_FilterColumnPropertyPath = (String)((TextBox)sender).Tag;

            try
            {
                this.CancelEdit();
                m_DataList.Filter = new Predicate<object>(this.IsMatching);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The flag stops the emptied boxes' TextChanged from re-filtering or clearing boxes in
        /// turn.
        /// </summary>
        private void ClearOtherFilters(TextBox excludeTextBox)
        {
            this.m_InClearFilters = true;

            foreach (var column in this.Columns)
            {
                var columnHeader = this.GetColumnHeaderFromColumn(column);
                var contentList = new List<TextBox>();

                if (columnHeader != null)
                {
                    GetVisualChildCollection(columnHeader, contentList);
                    if (contentList.Count == 1)
                    {
                        TextBox textBox = contentList.First();
                        if (textBox != excludeTextBox)
                        {
                            textBox.Text = null;
                        }
                    }
                }
            }

            this.m_InClearFilters = false;
        }

        private void ExtendedDataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Moves keyboard focus to the first TextBox inside the editing element, so typing goes
        /// straight into it.
        /// </summary>
        private void ExtendedDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            TextBox textBox = ExtendedDataGrid.GetChildOfType<TextBox>(e.EditingElement);
            if (textBox != null)
            {
                Keyboard.Focus(textBox);
            }
        }

        /// <summary>
        /// Searches depth-first, going into each child before its next sibling, and returns the
        /// first element of type T or null.
        /// </summary>
        private static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? ExtendedDataGrid.GetChildOfType<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }


        private DataGridColumn GetColumnBySortProperty(string property)
        {
            foreach (var column in this.Columns)
            {
                // The first column whose SortMemberPath equals the property wins.
                if (column.SortMemberPath == property)
                {
                    return column;
                }
            }

            return null;
        }

        /// <summary>
        /// Forwards the change, then after Add, Move or Reset queues re-selection of the pending or
        /// currently selected item at ApplicationIdle. Refresh and filter changes raise Reset, so
        /// they trigger it too. Remove and Replace do not.
        /// </summary>
        private void m_DataList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnDataListCollectionChanged(e);

            if (!this.IsNewItemSelectionDisabled)
            {
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Move || e.Action == NotifyCollectionChangedAction.Reset)
                {
                    if (m_RegisteredSelectItem == null)
                    {
                        m_RegisteredSelectItem = this.SelectedItem;
                    }
                    if (m_RegisteredSelectItem != null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(this.TrySelectAndDisplayRegisteredItem));
                    }
                }
            }

            RequestSaveSettings();
        }

        /// <summary>
        /// Builds a vertical StackPanel that holds a label and, when filtering applies, a Grid with
        /// the filter box. An ExtendedDataGridHeaderLabel is used when a text id or tooltip id is
        /// attached to the column, otherwise a plain Label. A TextBlock header's Text binding is
        /// copied to the label. The template is also assigned to the column before it is returned.
        /// </summary>
        public DataTemplate CreateCustomHeaderTemplate(DataGridColumn column, bool useFilter)
        {
            // The filter row needs a SortMemberPath because that path becomes the box's Tag and
            // the property that IsMatching reads.
            var useFilterInline = useFilter && !String.IsNullOrEmpty(column.SortMemberPath);
            var verticalStackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            verticalStackPanelFactory.AddHandler(MouseDownEvent, new MouseButtonEventHandler(this.StackPanel_MouseDown));

            String textId = ExtendedDataGridHeaderLabel.GetTextId(column);
            String textIdParameter = ExtendedDataGridHeaderLabel.GetTextIdParameter(column);
            Boolean isBold = ExtendedDataGridHeaderLabel.GetIsBold(column);
            String infoIconToolTipTextId = ExtendedDataGridHeaderLabel.GetInfoIconToolTipTextId(column);


            if (!String.IsNullOrEmpty(textId) || !String.IsNullOrEmpty(infoIconToolTipTextId))
            {
                var labelHeader = new FrameworkElementFactory(typeof(ExtendedDataGridHeaderLabel));
                labelHeader.SetValue(ExtendedDataGridHeaderLabel.InternalTextIdProperty, textId);
                labelHeader.SetValue(ExtendedDataGridHeaderLabel.InternalTextIdParameterProperty, textIdParameter);
                labelHeader.SetValue(ExtendedDataGridHeaderLabel.InternalIsBoldProperty, isBold);
                labelHeader.SetValue(ExtendedDataGridHeaderLabel.InternalInfoIconToolTipTextIdProperty, infoIconToolTipTextId);
                if (column.Header is TextBlock tb)
                {
                    labelHeader.SetBinding(ExtendedDataGridHeaderLabel.HeaderTextProperty, BindingOperations.GetBinding(tb, TextBlock.TextProperty));
                }

                verticalStackPanelFactory.AppendChild(labelHeader);
            }
            else
            {
                var labelHeader = new FrameworkElementFactory(typeof(Label));

                if (column.Header is TextBlock tb)
                {
                    labelHeader.SetBinding(ContentControl.ContentProperty, BindingOperations.GetBinding(tb, TextBlock.TextProperty));
                }
                else if (column.Header is string)
                {
                    labelHeader.SetValue(ContentControl.ContentProperty, column.Header);
                }

                verticalStackPanelFactory.AppendChild(labelHeader);
            }

            if (useFilterInline)
            {
                var gridFactory = new FrameworkElementFactory(typeof(Grid));
                verticalStackPanelFactory.AppendChild(gridFactory);

                var textBoxFactory = new FrameworkElementFactory(typeof(TextBox));
                textBoxFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 2));
                textBoxFactory.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
                textBoxFactory.SetValue(FrameworkElement.NameProperty, GetTextBoxName(column.SortMemberPath));
                textBoxFactory.SetValue(FrameworkElement.TagProperty, column.SortMemberPath);
                textBoxFactory.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(this.TextBox_TextChanged));
                textBoxFactory.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(this.TextBox_GotFocus));
                textBoxFactory.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(this.TextBox_LostFocus));
                textBoxFactory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(this.TextBox_Loaded));


                // Order matters: the TextBox is child 0 and the CancelFilterImage child 1, as
                // UpdateCancelFilterImageVisibility expects.
                gridFactory.AppendChild(textBoxFactory);

                var cancelImageFactory = new FrameworkElementFactory(typeof(CancelFilterImage));
                cancelImageFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                cancelImageFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                gridFactory.AppendChild(cancelImageFactory);
            }

            var dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = verticalStackPanelFactory;
            column.HeaderTemplate = dataTemplate;

            return dataTemplate;
        }

        /// <summary>
        /// Replaces every description with the header-rows key, if set, followed by the given one;
        /// for example Group and Name give [Group, Name].
        /// </summary>
        private void SetSortDescriptions(SortDescriptionCollection sortDescriptionCollection, SortDescription sortDescription)
        {
            sortDescriptionCollection.Clear();
            if (!string.IsNullOrEmpty(this.HeaderRowsSortPropertyName))
            {
                sortDescriptionCollection.Add(new SortDescription(this.HeaderRowsSortPropertyName, this.HeaderRowsSortDirection));
            }
            sortDescriptionCollection.Add(sortDescription);
        }

        /// <summary>
        /// Item2, when present, is passed as the single index argument of an indexed property. A
        /// null property info, a null item or any exception while reading gives null.
        /// </summary>
        private static object GetPropertyValueOrNull(Tuple<PropertyInfo, int?> propertyInfo, object item)
        {
            try
            {
                if (propertyInfo != null && item != null)
                {

                    if (propertyInfo.Item2.HasValue)
                    {
                        return propertyInfo.Item1.GetValue(item, new object[] { propertyInfo.Item2.Value });
                    }
                    else
                    {
                        return propertyInfo.Item1.GetValue(item, null);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
    }
}
