/*
 * Converts chart drawables into WPF elements on a canvas. Draw clears the canvas and then turns
 * each drawable into one element through CreateElement, adding them in list order, so later
 * drawables are painted over earlier ones. Kinds it doesn't handle are skipped. Boxes and texts
 * are positioned through the Canvas attached properties, while lines, polylines and pie slices
 * carry absolute coordinates in their geometry. Colours go through GetBrush, where null means
 * transparent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using BrideVik.App.Charting;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Draws the chart drawables of BrideVik.App.Charting as WPF shapes onto a canvas, replacing
    /// what the canvas held before.
    /// </summary>
    internal static class DrawableObjectRenderer
    {
        public static void Draw(Canvas canvas, IEnumerable<DrawableObject> drawableObjects, FontFamily fontFamily, double fontSize)
        {
            // The canvas is cleared even when the list is null, which leaves it empty.
            canvas.Children.Clear();
            foreach (var drawableObject in drawableObjects ?? Enumerable.Empty<DrawableObject>())
            {
                var element = CreateElement(drawableObject, fontFamily, fontSize);
                if (element != null)
                    canvas.Children.Add(element);
            }
        }

        private static UIElement CreateElement(DrawableObject drawableObject, FontFamily fontFamily, double fontSize)
        {
            switch (drawableObject)
            {
                case BoxObject box:
                    // Rectangles and text blocks have no coordinates of their own, so Place sets
                    // Canvas.Left and Canvas.Top for them.
                    return Place(new Rectangle { Width = box.Width, Height = box.Height, Fill = GetBrush(box.FillColor) }, box.Left, box.Top);
                case TextObject text:
                    // Every text uses the font family and size passed by the caller; the drawable
                    // only chooses bold or normal.
                    return Place(new TextBlock
                    {
                        Text = text.Text,
                        FontFamily = fontFamily,
                        FontSize = fontSize,
                        FontWeight = text.IsBold ? FontWeights.Bold : FontWeights.Normal,
                        Foreground = GetBrush(text.TextColor)
                    }, text.Location.X, text.Location.Y);
                case LineObject line:
                    return new Line { X1 = line.Point1.X, Y1 = line.Point1.Y, X2 = line.Point2.X, Y2 = line.Point2.Y, Stroke = GetBrush(line.StrokeColor), StrokeThickness = 1 };
                case PolylineObject polyline:
                    var shape = new Polyline
                    {
                        Points = new PointCollection(polyline.Points.Select(p => new Point(p.X, p.Y))),
                        Stroke = GetBrush(polyline.StrokeColor),
                        StrokeThickness = polyline.IsBold ? 2 : 1
                    };
                    // An optional clip rectangle cuts away the parts of the polyline outside it;
                    // without one, the whole line is drawn.
                    var clip = polyline.ClipRectangle;
                    if (clip != null)
                        shape.Clip = new RectangleGeometry(new Rect(clip.Left, clip.Top, clip.Width, clip.Height));
                    return shape;
                case ArcSegmentObject arc:
                    return new Path { Data = CreateArcGeometry(arc), Fill = GetBrush(arc.Color) };
                default:
                    return null;
            }
        }

        private static UIElement Place(UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            return element;
        }

        /// <summary>
        /// A pie slice; angles run clockwise from twelve o'clock, as the pie chart lays them out.
        /// </summary>
        private static Geometry CreateArcGeometry(ArcSegmentObject arc)
        {
            // Angle 0 points straight up from the centre, and angles grow clockwise because screen
            // y grows downward. With centre (50,50) and radius 10, 90 degrees gives (60,50) and
            // 180 gives (50,60).
            Point GetPoint(double degrees) => new Point(arc.MidPoint.X + arc.Radius * Math.Sin(degrees * Math.PI / 180),
                                                       arc.MidPoint.Y - arc.Radius * Math.Cos(degrees * Math.PI / 180));
            var midPoint = new Point(arc.MidPoint.X, arc.MidPoint.Y);
            // The figure runs from the centre out to the start angle, along the arc to the end
            // angle, and closes back to the centre, which forms the slice.
            var figure = new PathFigure { StartPoint = midPoint, IsClosed = true };
            figure.Segments.Add(new LineSegment(GetPoint(arc.StartAngleInDegrees), true));
            figure.Segments.Add(new ArcSegment(GetPoint(arc.EndAngleInDegrees), new Size(arc.Radius, arc.Radius), 0,
                arc.EndAngleInDegrees - arc.StartAngleInDegrees > 180, SweepDirection.Clockwise, true));
            return new PathGeometry(new[] { figure });
        }

        private static Brush GetBrush(DrawableColor color)
        {
            if (color == null)
                return Brushes.Transparent;
            // Each channel is passed straight through, alpha first.
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
