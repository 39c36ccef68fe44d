/*
 * Hosts the logs interface declared in its XAML; the code here only loads that markup when the
 * view is constructed.
 */
namespace BrideVik.ApplicationServer.UI.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for LogsView.xaml
    /// </summary>
    public partial class LogsView : UserControl
    {
        #region Constructors and Destructors

        public LogsView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
