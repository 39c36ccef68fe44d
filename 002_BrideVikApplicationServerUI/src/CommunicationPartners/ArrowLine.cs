/*
 * Draws a single straight arrow between two points held as dependency properties. Each time the
 * DefiningGeometry getter is read, it rebuilds the line figure from X1 to Y2 and then lets
 * ArrowLineBase add the head at (X2, Y2).
 */
using System.Windows;
using System.Windows.Media;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    /// <summary>
    /// Straight arrow from (X1, Y1) to (X2, Y2).
    /// </summary>
    public class ArrowLine : ArrowLineBase
    {
        public static readonly DependencyProperty X1Property = Register("X1");
        public static readonly DependencyProperty Y1Property = Register("Y1");
        public static readonly DependencyProperty X2Property = Register("X2");
        public static readonly DependencyProperty Y2Property = Register("Y2");

        public double X1 { get { return (double)GetValue(X1Property); } set { SetValue(X1Property, value); } }

        public double Y1 { get { return (double)GetValue(Y1Property); } set { SetValue(Y1Property, value); } }

        public double X2 { get { return (double)GetValue(X2Property); } set { SetValue(X2Property, value); } }

        public double Y2 { get { return (double)GetValue(Y2Property); } set { SetValue(Y2Property, value); } }

        /// <summary>
        /// Every coordinate defaults to 0.0 and is registered with AffectsMeasure, so changing one
        /// makes WPF measure the shape again and read the geometry anew.
        /// </summary>
        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(ArrowLine),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Clearing first matters because the shared PathGeometry still holds both the line
                // and the head from the previous read; without this, figures would pile up on
                // every read.
                pathgeo.Figures.Clear();
                pathfigLine.StartPoint = new Point(X1, Y1);
                polysegLine.Points.Clear();
                // A single point in the segment makes the count 1 in the base class, so the head
                // direction runs from StartPoint to this end point.
                polysegLine.Points.Add(new Point(X2, Y2));
                pathgeo.Figures.Add(pathfigLine);
                return base.DefiningGeometry;
            }
        }
    }
}
