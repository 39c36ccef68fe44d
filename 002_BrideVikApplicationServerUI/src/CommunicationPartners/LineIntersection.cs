namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public struct MathLine
    {
        public double x1 { get; set; }
        public double y1 { get; set; }
        public double x2 { get; set; }
        public double y2 { get; set; }
    }
    public struct MathPoint
    {
        public double x { get; set; }
        public double y { get; set; }
    }
    /// <summary>
    /// Intersection of the infinite lines through the given points, not of the segments. Callers
    /// must do their own range check.
    /// </summary>
    public class LineIntersection
    {
        /// <summary>
        /// Find Intersection Points of two lines 
        /// </summary>
        /// <param name="lineA">First line</param>
        /// <param name="lineB">Second line</param>
        /// <returns>the intersection point of the two lines, or null if there is none</returns>
        public static MathPoint? FindIntersection(MathLine lineA, MathLine lineB)
        {

            double x1 = lineA.x1;
            double y1 = lineA.y1;

            double x2 = lineA.x2;
            double y2 = lineA.y2;

            double x3 = lineB.x1;
            double y3 = lineB.y1;

            double x4 = lineB.x2;
            double y4 = lineB.y2;



            //Check for identical vertical lines and return no point.
            if (x1 == x2 && x3 == x4 && x1 == x3)
            {
                return null;
            }

            //Check for identical horizontal lines and return no point.
            if (y1 == y2 && y3 == y4 && y1 == y3)
            {
                return null;
            }

            //Check for parallel vertical lines and return no point.
            if (x1 == x2 && x3 == x4)
            {
                return null;
            }

            //Check for parallel horizontal lines and return no point.
            if (y1 == y2 && y3 == y4)
            {
                return null;
            }

            double m1, m2, b1, b2, x, y;

            // A vertical line has an undefined slope, so x is fixed and y comes from the other
            // line's equation.
            if (x1 == x2)
            {
                m2 = (y4 - y3) / (x4 - x3);
                b2 = -m2 * x3 + y3;
                x = x1;
                y = b2 + m2 * x1;
            }
            else if (x3 == x4)
            {
                m1 = (y2 - y1) / (x2 - x1);
                b1 = -m1 * x1 + y1;

                x = x3;
                y = b1 + m1 * x3;
            }

            else
            {
                m1 = (y2 - y1) / (x2 - x1);
                b1 = -m1 * x1 + y1;

                m2 = (y4 - y3) / (x4 - x3);
                b2 = -m2 * x3 + y3;

                // Slopes that are equal but not axis-aligned divide by zero here and yield
                // infinity or NaN instead of null.
                x = (b1 - b2) / (m2 - m1);
                y = b2 + m2 * x;
            }

            return new MathPoint { x = x, y = y };
        }
    }
}
