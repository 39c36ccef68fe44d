/*
 * Shows a grid of diagnosis property items and keeps their values current while the panel is
 * visible. Initialize supplies the context and items, and from then on a half-second timer asks
 * the context to update the item values in place. The timer runs only while the panel is shown,
 * and refreshes do nothing before Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.DiagnosisInfo
{
    /// <summary>
    /// Interaction logic for DiagnosisInfoListPanel.xaml
    /// </summary>
    public partial class DiagnosisInfoListPanel
    {
        private readonly DispatcherTimer m_DispatcherTimer;
        private List<DiagnosisInfoPropertyListItem> m_ListItems;
        private IDiagnosisInfoDialogContext m_ListPanelUpdater;

        public DiagnosisInfoListPanel()
        {
            InitializeComponent();

            // Ticks every 500 ms on the constructing thread's dispatcher, so refreshes run on the
            // thread that owns the grid.
            m_DispatcherTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, TimerCallback,
                Dispatcher.CurrentDispatcher);
            // Stays off until the panel becomes visible.
            m_DispatcherTimer.IsEnabled = false;
            IsVisibleChanged += DiagnosisInfoListPanel_IsVisibleChanged;

            // Has no effect here, since both fields stay null until Initialize runs.
            RefreshValues();
        }

        public void Initialize([NotNull] IDiagnosisInfoDialogContext updater, [NotNull] IEnumerable<DiagnosisInfoPropertyListItem> listItems)
        {
            if (updater == null) throw new ArgumentNullException("updater");
            if (listItems == null) throw new ArgumentNullException("listItems");

            m_ListPanelUpdater = updater;
            // ToList makes a copy, so the grid and later refreshes share one fixed set even if the
            // caller's sequence changes.
            m_ListItems = listItems.ToList();

            DataGrid.ItemsSource = m_ListItems;
            RefreshValues();

            // Clears any selection left over from binding the items.
            DataGrid.SelectedItem = null;
            DataGrid.SelectItem(null, true);
        }

        private void TimerCallback(object sender, EventArgs e)
        {
            RefreshValues();
        }

        private void DiagnosisInfoListPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Polling runs only while the panel is shown, so a hidden panel makes no update calls.
            if (IsVisible)
            {
                m_DispatcherTimer.Start();
            }
            else
            {
                m_DispatcherTimer.Stop();
            }
        }

        private void RefreshValues()
        {
            // Returns without doing anything until Initialize has set both fields.
            if (m_ListPanelUpdater != null && m_ListItems != null)
            {
                m_ListPanelUpdater.UpdateListItemValues(m_ListItems);
            }
        }
    }
}
