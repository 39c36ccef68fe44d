/*
 * Shows this text block only while the grid it points at has an items source that raises
 * collection change notifications and holds no items; in every other case the block is collapsed.
 * Setting BoundDataGrid moves the subscription to that grid's ItemsSourceChanged event. Each items
 * source change moves the collection listener to the new source, and each collection change
 * recomputes the visibility. Every path ends in UpdateVisibility, so the result follows the latest
 * grid, source and item count.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class ExtendedDataGridEmptyHintTextBlock
        : TextBlock
    {
        #region "Fields"
        /// <summary>
        /// These are the grid and source last subscribed to, kept so their handlers can be detached
        /// before switching. Both are null until BoundDataGrid is set.
        /// </summary>
        private ExtendedDataGrid m_CurrentDataGrid;
        private INotifyCollectionChanged m_CurrentSource;
        #endregion

        #region "Properties"
        public static readonly DependencyProperty BoundDataGridProperty =
          DependencyProperty.Register(
               "BoundDataGrid",
               typeof(ExtendedDataGrid),
               typeof(ExtendedDataGridEmptyHintTextBlock),
                new PropertyMetadata(null, BoundDataGridPropertyChangedCallback));

        public ExtendedDataGrid BoundDataGrid
        {
            get { return (ExtendedDataGrid)GetValue(BoundDataGridProperty); }
            set { SetValue(BoundDataGridProperty, value); }
        }
        #endregion

        #region "Methods"
        private static void BoundDataGridPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridEmptyHintTextBlock dataGridEmptyHintTextBlock = (ExtendedDataGridEmptyHintTextBlock)d;
            dataGridEmptyHintTextBlock.UpdateCurrentDataGrid();
        }

        /// <summary>
        /// Unsubscribes before reassigning, so a replaced grid no longer drives this block. Setting
        /// BoundDataGrid to null leaves no grid and ends with the block collapsed.
        /// </summary>
        private void UpdateCurrentDataGrid()
        {
            if (m_CurrentDataGrid != null)
            {
                m_CurrentDataGrid.ItemsSourceChanged -= M_CurrentDataGrid_ItemsSourceChanged;
            }

            m_CurrentDataGrid = BoundDataGrid;

            if (m_CurrentDataGrid != null)
            {
                m_CurrentDataGrid.ItemsSourceChanged += M_CurrentDataGrid_ItemsSourceChanged;
            }

            UpdateCurrentItemsSource();
        }

        private void M_CurrentDataGrid_ItemsSourceChanged(object sender, System.EventArgs e)
        {
            UpdateCurrentItemsSource();
        }

        private void UpdateCurrentItemsSource()
        {
            if (m_CurrentSource != null)
            {
                // The weak event manager holds the handler without the source's event keeping this
                // text block alive.
                CollectionChangedEventManager.RemoveHandler(m_CurrentSource, M_CurrentSource_CollectionChanged);
            }

            m_CurrentSource = m_CurrentDataGrid?.ItemsSource as INotifyCollectionChanged;

            if (m_CurrentSource != null)
            {
                CollectionChangedEventManager.AddHandler(m_CurrentSource, M_CurrentSource_CollectionChanged);
            }

            UpdateVisibility();
        }

        private void M_CurrentSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            Visibility visibility = Visibility.Collapsed;
            // A source that is null or does not raise change notifications never reaches the loop,
            // so the block stays collapsed even when that source is empty.
            if (m_CurrentSource != null)
            {
                visibility = Visibility.Visible;

                // Only the first enumerated item matters: any item sets Collapsed and stops the
                // loop, so the cost stays constant however large the collection is.
                foreach (object o in (IEnumerable)m_CurrentSource)
                {
                    visibility = Visibility.Collapsed;
                    break;
                }
            }

            Visibility = visibility;
        }
        #endregion
    }
}
