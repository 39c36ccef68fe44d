using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// One status aspect of the server, as ServerStatusProvider combines them.
    /// </summary>
    public interface IStateListener : INotifyPropertyChanged
    {
        IMultiLanguageText Text { get; }

        IMultiLanguageText HelpText { get; }

        BitmapImage Image { get; }

        bool IsSucceeded { get; }

        bool IsFailed { get; }

        ServerBaseState BaseState { get; }

        void Refresh();
    }
}
