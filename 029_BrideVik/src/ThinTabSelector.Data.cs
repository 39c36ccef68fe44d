/*
 * Holds the state of one tab button. Text and Tag are fixed at construction, while the enable and
 * highlight settings go through SetField, which raises PropertyChanged only when a new value
 * differs from the stored one, so bound views refresh on real changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace BrideVik
{
    public class ThinTabSelectorTabButtonInfo : INotifyPropertyChanged
    {
        private bool m_IsEnabled;
        private bool m_IsHighlighted;
        private Brush m_HighlightBrush;
        private double m_HighlightThickness;

        public string Text { get; }

        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set { SetField(ref m_IsEnabled, value); }
        }

        public object Tag { get; }

        public bool IsHighlighted
        {
            get { return m_IsHighlighted; }
            set { SetField(ref m_IsHighlighted, value); }
        }

        public Brush HighlightBrush
        {
            get { return m_HighlightBrush; }
            set { SetField(ref m_HighlightBrush, value); }
        }

        public double HighlightThickness
        {
            get { return m_HighlightThickness; }
            set { SetField(ref m_HighlightThickness, value); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ThinTabSelectorTabButtonInfo(string text, object tag = null)
        {
            Text = text;
            Tag = tag;
            // Goes through the setter so the default of true is stored; no handler can be attached
            // yet, so the event fires to nobody.
            IsEnabled = true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter reports itself
        /// without a string literal.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so assigning an equal value, such as null to a
            // null brush, returns false and sends no notification.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
