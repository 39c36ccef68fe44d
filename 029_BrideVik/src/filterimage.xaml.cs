using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for FilterImage.xaml
    /// </summary>
    public partial class FilterImage : UserControl
    {
        public FilterImage()
        {
            // Loads the XAML markup, creating the named image element; must run before accessing
            // it.
            InitializeComponent();
        }
    }
}
