/*
 * Holds a title and optional detail text for a list row, and raises PropertyChanged whenever
 * either is set through its property so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrideVik.App
{
    public class MessageListRowModel : INotifyPropertyChanged
    {
        private string m_Title;        
        public string Title
        {
            get { return m_Title; }
            set
            {
                m_Title = value;
                // Raises the event on every set, even when the value is unchanged;
                // CallerMemberName supplies "Title" as the property name.
                OnPropertyChanged();
            }
        }

        private string m_Detail;        
        public string Detail
        {
            get { return m_Detail; }
            set
            {
                m_Detail = value;
                OnPropertyChanged();
            }
        }

        public MessageListRowModel(string title, string detail)
        {
            // The constructors write the fields directly, so no change event fires during
            // construction.
            m_Title = title;
            m_Detail = detail;
        }

        public MessageListRowModel(string title)
        {
            m_Title = title;
        }
        

        protected virtual void OnPropertyChanged([CallerMemberName] string caller = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
