namespace BrideVik.App.Charting
{
    /// <summary>
    /// Maps logical chart values to pixel positions inside the series rectangle; the zoom factors
    /// are fixed at construction, so a resized rectangle needs a new instance.
    /// </summary>
    public sealed class CoordinateCalculator
    {
        readonly DrawableRectangle m_SeriesChartRectangle;
        readonly double m_ZoomX;
        readonly double m_ZoomY;
        readonly double m_YMinValue;
        readonly double m_XMinValue;

// Inputs: minimal and maximal values forseries in the XAxis and YAxis (in logical values, not in pixel), dimensions of series chart rectangle
// Outputs: none
// Description: Constructor, initializes internal objects needed to perform coordinate calculation (zoom in XAxis and YAxis, min values in XAxis and YAxis, etc.)

        public CoordinateCalculator(double minX, double maxX, double minY, double maxY, DrawableRectangle drawableRectangle)
        {
            this.m_SeriesChartRectangle = drawableRectangle;
            var xLength = maxX - minX; // lenght of XAxis, in logical units (not pixels) 
            // If maxX equals minX the division gives infinity or NaN in double arithmetic, with no
            // exception. Example: width 200 over range 0..50 gives 4 pixels per unit.
            m_ZoomX = this.m_SeriesChartRectangle.Size.Width / xLength; // scaling ratio (pixels/logical values)

            var yLength = maxY - minY; // lenght of YAxis, in logical units (not pixels) 
            // Same rule as X: an empty Y range yields infinity or NaN instead of throwing.
            m_ZoomY = this.m_SeriesChartRectangle.Size.Height / yLength; // scaling ratio (pixels/logical values)

            m_YMinValue = minY; //we need it as a reference point to compute y-coordinate
            m_XMinValue = minX;
        }

        public DrawableRectangle SeriesChartRectangle
        {
            get
            {
                return this.m_SeriesChartRectangle;
            }
        }

// Input parameter is a logical value on XAxis
// Output is a pixel value on XAxis 
// ----------------
// Description: Converts X-axis logical value into X-axis coordinate, by simply scaling it and shifting it by the left edge of the chart.
     
        public double GetXCoordinate(double xValue)
        {
            return ( (xValue - m_XMinValue) * m_ZoomX + this.m_SeriesChartRectangle.Left);
        }

// Input parameter is a logical value on YAxis
// Output is a pixel value on YAxis 
// ----------------
// Descruption: Converts Y-axis logical value into Y-axis coordinate, by simply scaling it and putting it higher or lower depending on the chart.

        public double GetYCoordinate(double yValue)
        {
            // Y is flipped so larger values sit higher. Example: height 100, top 10, minY 0, zoom
            // 2, value 20 gives 100 - 40 + 10 = 70.
            return (this.m_SeriesChartRectangle.Size.Height - (yValue - m_YMinValue) * m_ZoomY + this.m_SeriesChartRectangle.Top);
        }
    }
}
