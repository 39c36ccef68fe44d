/*
 * Shows a spinner of ten ellipses arranged in a circle and turns it in steps while the control is
 * visible. The constructor sets up a dispatcher timer and lays out the ellipses once. Visibility
 * changes start and stop the timer, and unloading stops it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using BrideVik.Styles;

namespace BrideVik.TaskExecution {
	/// <summary>
	/// Interaction logic for ProgressIndicator.xaml
	/// </summary>
	public partial class ProgressIndicator : UserControl {
		private readonly DispatcherTimer animationTimer;

		public ProgressIndicator() {
			this.InitializeComponent();
			// ContextIdle priority runs ticks only after more urgent dispatcher work. The timer
			// stays off until the control becomes visible.
			this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
			this.animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			this.animationTimer.IsEnabled = false;
			this.Init();
		}

		private void Start() {
			// Start attaches the handler and Stop detaches it, so calls should alternate.
			this.animationTimer.Tick += new EventHandler(this.HandleAnimationTick);
			this.animationTimer.Start();
		}

		private void Stop() {
			this.animationTimer.Stop();
			this.animationTimer.Tick -= new EventHandler(this.HandleAnimationTick);
		}

		private void HandleAnimationTick(object sender, EventArgs e) {
			// Each tick adds 36 degrees, so ten ticks (one per ellipse) make a full turn. The
			// modulo wraps 324 + 36 = 360 back to 0.
			this.SpinnerRotate.Angle = (this.SpinnerRotate.Angle + 36) % 360;
		}

		private void Init() {
			Brush ellipseBrush = new SolidColorBrush(Theme.UnifiedEColor);
			this.C0.Fill = ellipseBrush;
			this.C1.Fill = ellipseBrush;
			this.C2.Fill = ellipseBrush;
			this.C3.Fill = ellipseBrush;
			this.C4.Fill = ellipseBrush;
			this.C5.Fill = ellipseBrush;
			this.C6.Fill = ellipseBrush;
			this.C7.Fill = ellipseBrush;
			this.C8.Fill = ellipseBrush;
			this.C9.Fill = ellipseBrush;

			double centerX = 12.0;
			double centerY = 12.0;
			double radius = 12.0;
			for (int i = 0; i < 10; ++i) {
				var ellipse = (Ellipse)FindName("C" + i);
				// Adding π puts C0 at left 12, top 0 (sin π = 0, cos π = −1). Each following
				// ellipse sits 36 degrees further round.
				ellipse.SetValue(Canvas.LeftProperty, centerX + Math.Sin(Math.PI + i * 2 * Math.PI / 10) * radius);
				ellipse.SetValue(Canvas.TopProperty, centerY + Math.Cos(Math.PI + i * 2 * Math.PI / 10) * radius);
			}

			// ToList snapshots the children because the loop adds to that same collection. Each
			// ellipse gets a white copy behind it, with the same size and position.
			foreach (Ellipse outline_ellipse in this.ellipsesCanvas.Children.Cast<UIElement>().ToList()) {

				Ellipse e = new Ellipse {
					Width = outline_ellipse.Width,
					Height = outline_ellipse.Height,
					Stretch = outline_ellipse.Stretch,
					Fill = Brushes.White
				};
				Canvas.SetLeft(e, Canvas.GetLeft(outline_ellipse));
				Canvas.SetTop(e, Canvas.GetTop(outline_ellipse));
				Panel.SetZIndex(e, 0);
				Panel.SetZIndex(outline_ellipse, 1);
				this.ellipsesCanvas.Children.Add(e);
			}

		}
		private void HandleUnloaded(object sender, RoutedEventArgs e) {
			this.Stop();
		}

		private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if ((bool)e.NewValue) {
				this.Start();
			} else {
				this.Stop();
			}
		}

	}
}
