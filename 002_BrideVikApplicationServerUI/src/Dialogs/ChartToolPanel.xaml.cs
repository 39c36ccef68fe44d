namespace BrideVik.ApplicationServer.UI.Dialogs
{
	using System.Diagnostics.CodeAnalysis;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	using System;



	/// <summary>
	///     Interaction logic for ChartToolPanel.xaml
	/// </summary>
	public partial class ChartToolPanel : UserControl
	{
		#region Fields association [8]

		/// <summary>
		/// Event is risen when 'Zoom In' function is triggered via user control.
		/// </summary>
		public event EventHandler ZoomInClicked;

		/// <summary>
		/// Event is risen when 'Zoom Out' function is triggered via user control.
		/// </summary>
		public event EventHandler ZoomOutClicked;

		/// <summary>
		/// Event is risen when 'Reset Zoom' function is triggered via user control.
		/// </summary>
		public event EventHandler ZoomDefaultClicked;

		/// <summary>
		/// Dependency property to assign a brush to background of control's buttons.
		/// </summary>
		public static readonly DependencyProperty ButtonBackgroundProperty =
			DependencyProperty.Register("ButtonBackground", typeof(Brush), typeof(ChartToolPanel), new PropertyMetadata(Brushes.White));

		/// <summary>
		/// Dependency property to assign a brush to border of control's buttons.
		/// </summary>
		public static readonly DependencyProperty ButtonBorderProperty =
			DependencyProperty.Register("ButtonBorder", typeof(Brush), typeof(ChartToolPanel), new PropertyMetadata(Brushes.Black));

		#endregion



		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ChartToolPanel"/> class.
		/// </summary>
		public ChartToolPanel()
		{
			// The named image elements are null until InitializeComponent has built the XAML tree,
			// so it must run first.
			InitializeComponent();

			this.zoomInImage.Source = GetImageFromResource("ZoomIn.png");
			this.zoomOutImage.Source = GetImageFromResource("ZoomOut.png");
			this.zoomDefaultImage.Source = GetImageFromResource("ZoomDefault.png");
		}

		#endregion



		#region Properties

		/// <summary>
		/// Gets or sets a brush for the background of the control's buttons.
		/// </summary>
		public Brush ButtonBackground
		{
			get { return (Brush)this.GetValue(ButtonBackgroundProperty); }
			set { this.SetValue(ButtonBackgroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets a brush for the border of the control's buttons.
		/// </summary>
		public Brush ButtonBorder
		{
			get { return (Brush)this.GetValue(ButtonBorderProperty); }
			set { this.SetValue(ButtonBorderProperty, value); }
		}

		#endregion



		#region Methods

		/// <summary>
		/// Each border acts as a button. A press with any mouse button raises the matching event,
		/// which carries no data.
		/// </summary>
		private void ZoomInBorder_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Handlers are optional. If none is attached, the press is ignored.
			if (this.ZoomInClicked != null)
			{
				this.ZoomInClicked(this, EventArgs.Empty);
			}
		}

		private void ZoomOutBorder_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (this.ZoomOutClicked != null)
			{
				this.ZoomOutClicked(this, EventArgs.Empty);
			}
		}

		private void ZoomDefaultBorder_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (this.ZoomDefaultClicked != null)
			{
				this.ZoomDefaultClicked(this, EventArgs.Empty);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Uri.#ctor(System.String,System.UriKind)", Justification = "This app contains only texts translated in English.")]
		private static BitmapImage GetImageFromResource(string imageFile)
		{
			// The relative pack URI is built from the running assembly's name, so the images must
			// be compiled as resources under _Resources in this same assembly. For an assembly
			// named UI, the result is "/UI;component/_Resources/ZoomIn.png".
			AssemblyName executingAssembly = Assembly.GetExecutingAssembly().GetName();
			var uri = new Uri("/" + executingAssembly.Name + ";component/_Resources/" + imageFile, UriKind.Relative);
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.UriSource = uri;
			bitmapImage.EndInit();
			return bitmapImage;
		}

		#endregion
	}
}
