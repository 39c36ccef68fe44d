/*
 * Keeps a data grid of error-log view models in step with a context that holds either active or
 * archived errors. Items are first loaded by InitializeInternal once a context is set and the
 * control is loaded. After that, a dispatcher timer refreshes them every 500 ms, and it runs only
 * while the panel is visible. Archived mode appends the items fetched after the last shown Id and
 * caps the list at 500, while active mode re-syncs against the context's full list by Id. Every
 * collection change raises EntriesCountChanged and updates the confirm button and the empty-state
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Styles;

namespace BrideVik.DiagnosisInfo
{
	/// <summary>
	/// Interaction logic for DiagnosisErrorLogItemListPanel.xaml
	/// </summary>
	public partial class DiagnosisErrorLogItemListPanel
	{
		private readonly ObservableCollectionFast<DiagnosisErrorLogItemViewModel> m_LogItems;
		private IDiagnosisErrorLogItemDialogContext m_Context;

		public int EntriesCount => m_LogItems?.Count ?? 0;

		public event EventHandler EntriesCountChanged;
		public event EventHandler ConfirmClicked;

		public DiagnosisErrorLogItemListPanel()
		{
			m_LogItems = new ObservableCollectionFast<DiagnosisErrorLogItemViewModel>();

			InitializeComponent();

			DataGrid.ItemsSource = m_LogItems;
			// Created disabled; IsVisibleChanged starts it when the panel becomes visible and
			// stops it when hidden.
			m_DispatcherTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, RefreshTimerCallback, Dispatcher.CurrentDispatcher)
			{
				IsEnabled = false
			};
			Loaded += DiagnosisErrorLogItemListPanel_Loaded;
			IsVisibleChanged += DiagnosisErrorLogItemListPanel_IsVisibleChanged;

			DataGrid.SelectionChanged += DataGrid_SelectionChanged;

			CollectionChangedEventManager.AddHandler(m_LogItems, LogItemsCollectionChangedHandler);

			UpdateDetailsTextBox();

			UpdateConfirmButton();
		}

		public void Initialize([NotNull] IDiagnosisErrorLogItemDialogContext context)
		{
			m_Context = context ?? throw new ArgumentNullException(nameof(context));

			if (m_Context.Mode == DiagnosisErrorLogItemMode.ArchivedErrors)
			{
				DetailedErrorTextColumn.Width = new DataGridLength(200);
			}
			else
			{
				DetailedErrorTextColumn.Width = new DataGridLength(300);
			}

			// Only active errors can be confirmed, so the confirm button is collapsed in archived
			// mode.
			ConfirmButton.Visibility = context.Mode == DiagnosisErrorLogItemMode.ActiveErrors ? Visibility.Visible : Visibility.Collapsed;

			InitializeInternal();
		}

		private void DiagnosisErrorLogItemListPanel_Loaded(object sender, RoutedEventArgs e)
		{
			InitializeInternal();
		}

		private void ManageConfirmedOnColumnVisibility()
		{
			if (m_Context == null)
			{
				return;
			}

			if (m_Context.Mode == DiagnosisErrorLogItemMode.ArchivedErrors)
			{
				if (!DataGrid.Columns.Contains(ConfirmedOnColumn))
				{
					DataGrid.Columns.Add(ConfirmedOnColumn);
				}
			}
			else if (m_Context.Mode == DiagnosisErrorLogItemMode.ActiveErrors)
			{
				if (DataGrid.Columns.Contains(ConfirmedOnColumn))
				{
					DataGrid.Columns.Remove(ConfirmedOnColumn);
				}
			}
		}

		private void InitializeInternal()
		{
			// Initialize and Loaded can come in either order, so both call here and only the later
			// of the two loads items; any later Loaded event reloads the whole list.
			if (m_Context == null || !IsLoaded)
			{
				return;
			}

			var mode = m_Context.Mode;
			m_LogItems.Clear();
			m_LogItems.AddRange(m_Context.GetLogItems().Select(a => new DiagnosisErrorLogItemViewModel(a, mode)));

			// Selecting the last item fills the details box through SelectionChanged; with no
			// items the selection is null and the box is cleared.
			DataGrid.SelectedItem = m_LogItems.LastOrDefault();

			ManageConfirmedOnColumnVisibility();

			// Until this is set, the timer callback returns at once, so it never reads the context
			// before the first load.
			m_IsInitialized = true;
		}

		private bool m_IsInitialized;

		private void DiagnosisErrorLogItemListPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				m_DispatcherTimer.Start();
			}
			else
			{
				m_DispatcherTimer.Stop();
			}
		}

		private readonly DispatcherTimer m_DispatcherTimer;

		private void RefreshTimerCallback(object sender, EventArgs e)
		{
			if (!m_IsInitialized)
			{
				return;
			}

			var mode = m_Context.Mode;

			if (m_Context.Mode == DiagnosisErrorLogItemMode.ArchivedErrors)
			{
				long? lastId = null;

				// lastId stays null while the list is empty, and the context gets null as the
				// starting point.
				if (m_LogItems.Count > 0)
				{
					lastId = m_LogItems.Last().Id;
				}

				var addItem = m_Context.GetLogItems(lastId);

				if (addItem.AnyAllowNull())
				{
					m_LogItems.AddRange(addItem.Select(a => new DiagnosisErrorLogItemViewModel(a, mode)));
				}

				// Handle limits

				if (m_LogItems.Count > 500)
				{
					m_LogItems.FreezeEvents();

					// Removes Count - 500 items from the front: with 520 items, i runs from 519
					// down to 500, so the 20 oldest are dropped and the last 500 remain.
					for (var i = m_LogItems.Count - 1; i >= 500; i--)
					{
						m_LogItems.RemoveAt(0);
					}

					m_LogItems.ResumeEvents();
				}
			}
			else
			{
				var newItems = m_Context.GetLogItems().ToList();
				// A snapshot is iterated because removing from m_LogItems while enumerating it
				// would throw.
				var existingItems = m_LogItems.ToArray();

				// Remove old item

				foreach (var existingItem in existingItems)
				{
					// Example: shown Ids {1,2,3} and context Ids {2,3,4} remove 1 here and add 4
					// below, giving {2,3,4}; kept rows are not rebuilt, so they keep the view
					// models they were created with.
					var sameItem = newItems.FirstOrDefault(a => a.Id == existingItem.Id);

					if (sameItem == null)
					{
						m_LogItems.Remove(existingItem);
					}
				}

				// Add new items

				foreach (var newItem in newItems)
				{
					var sameItem = m_LogItems.FirstOrDefault(a => a.Id == newItem.Id);

					if (sameItem == null)
					{
						m_LogItems.Add(new DiagnosisErrorLogItemViewModel(newItem, mode));
					}
				}
			}
		}

		private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateDetailsTextBox();
		}

		private void UpdateDetailsTextBox()
		{
			var selectedModel = DataGrid.SelectedItem as DiagnosisErrorLogItemViewModel;

			if (selectedModel != null)
			{
				DetailsTextBox.Text = selectedModel.DetailedErrorText;
			}
			else
			{
				DetailsTextBox.Text = "";
			}
		}

		private void LogItemsCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			EntriesCountChanged?.Invoke(this, EventArgs.Empty);

			if (m_Context.Mode == DiagnosisErrorLogItemMode.ActiveErrors)
			{
				// Only active mode shows the empty-state text, and only when no entries remain.
				NoActiveSystemErrorsTextBlock.Visibility = EntriesCount > 0 ? Visibility.Collapsed : Visibility.Visible;
			}

			UpdateConfirmButton();
		}

		private void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
		{
			ConfirmClicked?.Invoke(this, EventArgs.Empty);
		}

		private void UpdateConfirmButton()
		{
			ConfirmButton.IsEnabled = EntriesCount > 0;
		}
	}


}
