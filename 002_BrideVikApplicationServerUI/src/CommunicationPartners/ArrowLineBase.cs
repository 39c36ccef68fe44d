/*
 * Provides the arrow head for line shapes. A derived class clears pathgeo, sets the start of
 * pathfigLine and the points of polysegLine, adds pathfigLine, and then returns
 * base.DefiningGeometry. The base reads the last segment of the line, builds a two-stroke head at
 * its end and appends that head to the same geometry. ArrowAngle (default 45 degrees) and
 * ArrowLength (default 8) set the shape of the head.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// A line shape with an arrow head at its end. Derived classes fill pathfigLine and
    /// polysegLine and add the figure to pathgeo; the head is added here.
    /// </summary>
    public abstract class ArrowLineBase : Shape
    {
        /// <summary>
        /// This is the geometry handed to WPF. Because the head is appended on each read, a derived
        /// class has to clear its figures before adding its own.
        /// </summary>
        protected PathGeometry pathgeo;
        protected PathFigure pathfigLine;
        protected PolyLineSegment polysegLine;
        private readonly PathFigure m_PathfigHead;
        private readonly PolyLineSegment m_PolysegHead;

        public static readonly DependencyProperty ArrowAngleProperty =
            DependencyProperty.Register("ArrowAngle", typeof(double), typeof(ArrowLineBase),
                new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ArrowLengthProperty =
            DependencyProperty.Register("ArrowLength", typeof(double), typeof(ArrowLineBase),
                new FrameworkPropertyMetadata(8.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        protected ArrowLineBase()
        {
            pathgeo = new PathGeometry();
            pathfigLine = new PathFigure();
            polysegLine = new PolyLineSegment();
            // The line figure and its segment are linked once, here; derived classes change only
            // the points, not this structure.
            pathfigLine.Segments.Add(polysegLine);

            m_PathfigHead = new PathFigure();
            m_PolysegHead = new PolyLineSegment();
            // The head figure is private and reused, and its points are rewritten on each read.
            m_PathfigHead.Segments.Add(m_PolysegHead);
        }

        public double ArrowAngle
        {
            get { return (double)GetValue(ArrowAngleProperty); }
            set { SetValue(ArrowAngleProperty, value); }
        }

        public double ArrowLength
        {
            get { return (double)GetValue(ArrowLengthProperty); }
            set { SetValue(ArrowLengthProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                int count = polysegLine.Points.Count;
                if (count > 0)
                {
                    // The head follows the last segment. With one point that segment starts at the
                    // figure's start; otherwise it starts at the second-to-last point.
                    Point pt1 = count == 1 ? pathfigLine.StartPoint : polysegLine.Points[count - 2];
                    Point pt2 = polysegLine.Points[count - 1];
                    // The vector points from the tip back along the line, so rotating it by half
                    // the angle in each direction gives the two barbs.
                    Vector vector = pt1 - pt2;
                    // A zero-length last segment has no direction, so no head is added and only
                    // the line is returned.
                    if (vector.Length > 0)
                    {
                        vector.Normalize();
                        vector *= ArrowLength;
                        var rotate = new Matrix();
                        rotate.Rotate(ArrowAngle / 2);
                        m_PolysegHead.Points.Clear();
                        m_PathfigHead.StartPoint = pt2 + vector * rotate;
                        m_PolysegHead.Points.Add(pt2);
                        // The matrix already holds plus half the angle, so rotating by minus the
                        // full angle leaves minus half. Example: for a line from (0,0) to (10,0)
                        // with length 8 and angle 45, the barbs end near (2.61, -3.06) and (2.61,
                        // 3.06), with the tip at (10, 0).
                        rotate.Rotate(-ArrowAngle);
                        m_PolysegHead.Points.Add(pt2 + vector * rotate);
                        pathgeo.Figures.Add(m_PathfigHead);
                    }
                }

                return pathgeo;
            }
        }
    }
}
