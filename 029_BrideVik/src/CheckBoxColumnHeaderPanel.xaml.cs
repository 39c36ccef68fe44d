/*
 * Header content for a check box column: one tri-state check box summarises every row's IsChecked
 * value, and a click sets all rows at once. On Loaded it finds the enclosing ExtendedDataGrid and
 * column header and subscribes to their changes. It also listens to property changes of each row
 * item, so the header is recounted whenever a row changes. Clicks cycle through checked and
 * unchecked, and, when a snapshot exists, back to the mixed per-row values saved before the first
 * bulk check. Row values are read and written by reflection on a property named IsChecked, with
 * the PropertyInfo cached per item type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for CheckBoxColumnHeaderPanel.xaml
    /// </summary>
    public partial class CheckBoxColumnHeaderPanel : StackPanel
    {
        ExtendedDataGrid m_DataGrid;
        DataGridColumnHeader m_HeaderControl;

        /// <summary>
        /// Per-item IsChecked values saved when a click moves from mixed to all checked. They are
        /// kept across bulk clicks and row additions, and dropped by a single-row change, a new
        /// items source or a restore.
        /// </summary>
        Dictionary<object, bool> m_OldStates;
        /// <summary>
        /// Set while a click rewrites all rows, so any recount requested during that loop returns
        /// at once.
        /// </summary>
        bool m_IsWithinBulkOperation;
        /// <summary>
        /// The header state the click handler cycles from: true, false, or null for mixed.
        /// </summary>
        bool? m_CurrentTriState;
        /// <summary>
        /// m_LastType and m_LastPropertyInfo form a one-entry cache shared by the reader and the
        /// writer; a list mixing item types reloads it at each type switch.
        /// </summary>
        System.Type m_LastType;
        PropertyInfo m_LastPropertyInfo;

        public CheckBoxColumnHeaderPanel()
        {
            InitializeComponent();
            Loaded += CheckBoxColumnHeaderPanel_Loaded;
        }

        void CheckBoxColumnHeaderPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Both ancestors are looked up on Loaded, once the panel sits inside the grid's visual
            // tree.
            m_DataGrid    = UIUtilities.FindVisualParent<ExtendedDataGrid>(this);
            m_HeaderControl = UIUtilities.FindVisualParent<DataGridColumnHeader>(this);

            m_DataGrid.DataListCollectionChanged += M_DataGrid_DataListCollectionChanged;
            m_DataGrid.ItemsSourceChanged        += M_DataGrid_ItemsSourceChanged;
            m_HeaderControl.DataContextChanged   += M_HeaderControl_DataContextChanged;

            // Subscribe to the current rows and count them before binding the label to the column.
            AdviseToItems();
            Reset();
        }

        void M_HeaderControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Reset();
        }

        void M_DataGrid_ItemsSourceChanged(object sender, System.EventArgs e)
        {
            AdviseToItems();
        }

        /// <summary>
        /// Hooks each row that raises PropertyChanged, filtered to the IsChecked property name,
        /// then recounts. Rows without INotifyPropertyChanged are still counted but cannot trigger
        /// a recount themselves. Any saved snapshot is discarded because it belonged to the
        /// previous rows.
        /// </summary>
        void AdviseToItems()
        {
            if (m_DataGrid.ItemsSource != null)
            {
                foreach (object o in m_DataGrid.ItemsSource)
                {
                    if (o is INotifyPropertyChanged item)
                    {
                        PropertyChangedEventManager.AddHandler(item, ItemPropertyChanged, GetIsCheckedProperty());
                    }
                }

                UpdateHeaderCheckBoxState(false);
            }

            m_OldStates = null;
        }

        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateHeaderCheckBoxState(false);
        }

        /// <summary>
        /// Only added rows get a handler, but every action recounts while keeping the snapshot, so
        /// rows added after a bulk check come back as false on restore.
        /// </summary>
        void M_DataGrid_DataListCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged notifyItem)
                    {
                        PropertyChangedEventManager.AddHandler(notifyItem, ItemPropertyChanged, GetIsCheckedProperty());
                    }
                }
            }

            UpdateHeaderCheckBoxState(true);
        }

        /// <summary>
        /// Binds the header label and the check box border to the column's own properties, so
        /// setting TextId, IsBold, the info tool tip or the visibilities on the column shows up
        /// here. Nothing happens unless the header belongs to an ExtendedDataGridCheckBoxColumn.
        /// </summary>
        void Reset()
        {
            if (m_HeaderControl?.Column is ExtendedDataGridCheckBoxColumn column)
            {
                Binding b = new Binding { Source = column, Path = new System.Windows.PropertyPath(ExtendedDataGridHeaderLabel.TextIdProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalTextIdProperty, b);

                Binding b2 = new Binding { Source = column, Path = new System.Windows.PropertyPath(ExtendedDataGridHeaderLabel.InfoIconToolTipTextIdProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalInfoIconToolTipTextIdProperty, b2);

                Binding b3 = new Binding { Source = column, Path = new System.Windows.PropertyPath(ExtendedDataGridHeaderLabel.IsBoldProperty) };
                HeaderLabel.SetBinding(ExtendedDataGridHeaderLabel.InternalIsBoldProperty, b3);
                
                Binding b6 = new Binding { Source = column, Path = new System.Windows.PropertyPath(ExtendedDataGridCheckBoxColumn.HeaderLabelVisibilityProperty) };
                HeaderLabel.SetBinding(Label.VisibilityProperty, b6);
                
                Binding b7 = new Binding { Source = column, Path = new System.Windows.PropertyPath(ExtendedDataGridCheckBoxColumn.HeaderCheckBoxVisibilityProperty) };
                CheckBoxBorder.SetBinding(Grid.VisibilityProperty, b7);
            }
        }

        /// <summary>
        /// Counts checked and unchecked rows: all checked gives true, none checked gives false, a
        /// mix gives null. For example, 2 checked and 1 unchecked gives null; an empty or missing
        /// source gives 0 and 0, which shows false. Passing keepOldStates false drops the snapshot,
        /// so a row edited by hand ends the restore cycle.
        /// </summary>
        void UpdateHeaderCheckBoxState(bool keepOldStates = false)
        {
            if (m_IsWithinBulkOperation)
            {
                return;
            }
            
            int checkedCount = 0;
            int uncheckedCount = 0;
            
            System.Collections.IEnumerable itemsSource = m_DataGrid?.ItemsSource;
            if (itemsSource != null)
            {
                foreach (object o in itemsSource)
                {
                    bool b = GetIsCheckedValueFromModel(o);
                    if (b)
                    {
                        checkedCount++;
                    }
                    else
                    {
                        uncheckedCount++;
                    }
                }
            }

            if (checkedCount == 0 || uncheckedCount == 0)
            {
                HeaderCheckBox.IsChecked = checkedCount > 0;
            }
            else
            {
                HeaderCheckBox.IsChecked = null;
            }

            // Stored so the next click starts from what the header actually shows.
            m_CurrentTriState = HeaderCheckBox.IsChecked;
            if (!keepOldStates)
            {
                m_OldStates = null;
            }
        }

        /// <summary>
        /// Returns false for null items and for types without an IsChecked property; the cast
        /// requires the property value to be a bool.
        /// </summary>
        bool GetIsCheckedValueFromModel(object item)
        {
            // Cache the PropertyInfo on the first call and only if we are dealing with a new type
            System.Type itemType = item?.GetType();
            if (itemType != m_LastType)
            {
                m_LastType = itemType;
                m_LastPropertyInfo = itemType?.GetProperty(GetIsCheckedProperty());
            }
            
            return m_LastPropertyInfo != null && (bool)m_LastPropertyInfo.GetValue(item);
        }

        string GetIsCheckedProperty()
        {
            return "IsChecked";
        }
        
        void CheckBoxBorder_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_IsWithinBulkOperation = true;

                // Mixed state: every row is saved and then checked, which gives the snapshot used
                // by the later restore.
                if (!m_CurrentTriState.HasValue)
                {
                    // => cycle to CHECKED
                    
                    // From tri state to CHECKED
                    // we need to store the old values to be able to restore the values PER ITEM when going back to tri state
                    m_OldStates = new Dictionary<object, bool>();
                    foreach (object item in GetAllItems())
                    {
                        bool isChecked = GetIsCheckedValueFromModel(item);
                        m_OldStates.Add(item, isChecked);
                        SetIsCheckedValue(item, true);
                    }

                    m_CurrentTriState = true;
                }
                else if (m_CurrentTriState.Value)
                {
                    // => cycle to UNCHECKED
                    
                    foreach (object item in GetAllItems())
                    {
                        SetIsCheckedValue(item, false);
                    }

                    m_CurrentTriState = false;
                }
                else if (!m_CurrentTriState.Value)
                {
                    // With a snapshot, this click puts each row back to its saved value; rows
                    // missing from the snapshot, such as ones added since, become false. The
                    // finally block then works out the header state from the restored rows.
                    if (m_OldStates != null)
                    {
                        // => cycle to TRI STATE
                        
                        // Restore the values ONE BY ONE
                        foreach (object item in GetAllItems())
                        {
                            if (!m_OldStates.TryGetValue(item, out bool oldValue)) oldValue = false;
                            SetIsCheckedValue(item, oldValue); 
                        }

                        m_OldStates = null;
                    }
                    else
                    {
                        // => cycle to ALL CHECKED

                        // We don't have a state, so we just toggle to true
                        foreach (object item in GetAllItems())
                        {
                            SetIsCheckedValue(item, true);
                        }

                        m_CurrentTriState = true;
                    }
                }
            }
            finally
            {
                // The flag is cleared before recounting; otherwise the recount below would return
                // at once.
                m_IsWithinBulkOperation = false;

                e.Handled = true;
                
                // Update the items to make sure the UI is reflecting the user intent 
                // (the operations above might not have actually changed the values because they are already E.g. FALSE)
                UpdateHeaderCheckBoxState(true);
            }
        }

        /// <summary>
        /// Returns an empty list when there is no source, so the click loops run zero times.
        /// </summary>
        System.Collections.IEnumerable GetAllItems()
        {
            if (m_DataGrid?.ItemsSource != null)
            {
                return m_DataGrid.ItemsSource;
            }
            return new List<object>();
        }

        /// <summary>
        /// Writes through the same cached PropertyInfo as the reader; items lacking an IsChecked
        /// property are skipped.
        /// </summary>
        void SetIsCheckedValue(object item, bool newIsChecked)
        {
            // Cache the PropertyInfo on the first call and only if we are dealing with a new type
            System.Type itemType = item?.GetType();
            if (itemType != m_LastType)
            {
                m_LastType = itemType;
                m_LastPropertyInfo = itemType?.GetProperty(GetIsCheckedProperty());
            }
            
            if (m_LastPropertyInfo != null)
            {
                m_LastPropertyInfo.SetValue(item, newIsChecked);
            }
        }
    }
}
