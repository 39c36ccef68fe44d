/*
 * Holds one localized text keyed by an id, showing the id itself until assembly-internal code
 * assigns the real text, and raising PropertyChanged for "Text" on every assignment so bound views
 * refresh.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace BrideVik
{
    [DebuggerDisplay("MultiLanguageText: { this.ToString() }")]
    internal sealed class MultiLanguageText : IMultiLanguageText, INotifyPropertyChanged
    {
        #region Constructors

        internal MultiLanguageText(string textId)
        {
            this.Id = textId;
            // Until Text is assigned, the id stands in as the displayed text.
            this.m_Text = textId;
        }

        #endregion

        #region IMultiLanguageText Members

        public string Id { get; private set; }

        public string Text
        {
            get { return m_Text; }
            internal set
            {
                m_Text = value;
                // Copying the delegate first keeps a subscriber that detaches after the null check
                // from causing a null call.
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Text"));
            }
        }
        string m_Text;

        public bool IsMissing { get; internal set; }
        #endregion

        public override string ToString()
        {
            // Id "Ok" with Text "OK" gives "Ok (OK)"; a null or empty Id gives just the text.
            return string.IsNullOrEmpty(this.Id) ? this.Text : this.Id + " (" + this.Text + ")";
        }

        internal static string GetTextNotFoundText(string id)
        {
            return "<Text not found>";
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
