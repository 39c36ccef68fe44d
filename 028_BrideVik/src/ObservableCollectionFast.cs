using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BrideVik
{
	/// <summary>
	/// Observable collection that adds ranges and batches changes with a single Reset
	/// notification instead of one notification per item.
	/// </summary>
	public class ObservableCollectionFast<T> : ObservableCollection<T>
	{
		private bool m_IsFrozen;

		public void AddRange(IEnumerable<T> items)
		{
			var wasFrozen = m_IsFrozen;
			FreezeEvents();
			foreach (var item in items)
			{
				Add(item);
			}

			if (!wasFrozen)
			{
				ResumeEvents();
			}
		}

		/// <summary>
		/// Holds back change notifications until ResumeEvents.
		/// </summary>
		public void FreezeEvents()
		{
			m_IsFrozen = true;
		}

		/// <summary>
		/// Sends one Reset notification for all changes since FreezeEvents.
		/// </summary>
		public void ResumeEvents()
		{
			m_IsFrozen = false;
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (!m_IsFrozen)
			{
				base.OnCollectionChanged(e);
			}
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (!m_IsFrozen)
			{
				base.OnPropertyChanged(e);
			}
		}
	}
}
