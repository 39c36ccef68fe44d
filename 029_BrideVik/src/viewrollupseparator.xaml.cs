using System.Windows.Controls;

namespace BrideVik {
	/// <summary>
	/// Interaction logic for ViewRollUpSeparator.xaml
	/// </summary>
	public partial class ViewRollUpSeparator : UserControl {
		/// <summary>
		/// The markup has no content, so this control renders nothing itself.
		/// </summary>
		public ViewRollUpSeparator() {
			this.InitializeComponent();
		}
	}
}
