/*
 * Arrow shape whose shaft follows a list of points: each time WPF reads DefiningGeometry, the path
 * geometry is rebuilt from Points before the base geometry is returned.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
	/// Arrow that ends with a polyline
	public class ArrowPolyline : ArrowLineBase
	{
		public static readonly DependencyProperty PointsProperty =
			DependencyProperty.Register("Points"
				, typeof(PointCollection)
				, typeof(ArrowPolyline)
				, new FrameworkPropertyMetadata((PointCollection)null,
					FrameworkPropertyMetadataOptions.AffectsMeasure));

		public PointCollection Points
		{
			get
			{
				return (PointCollection)GetValue(PointsProperty);
			}
			set
			{
				SetValue(PointsProperty, value);
			}
		}
		public ArrowPolyline()
		{
			Points = new PointCollection();
		}
		protected override Geometry DefiningGeometry
		{
			get
			{
				// remove previous points
				pathgeo.Figures.Clear();

				// The first point starts the figure and the rest become polyline segments; with no
				// points the path geometry gets no figure.
				if (Points.Count > 0)
				{
					pathfigLine.StartPoint = Points[0];

					polysegLine.Points.Clear();
					for (int i = 1; i < Points.Count; ++i)
					{
						polysegLine.Points.Add(Points[i]);
					}

					this.pathgeo.Figures.Add(this.pathfigLine);
				}
				return base.DefiningGeometry;
			}
		}
	}
}
