/*
 * One axis tick: a position on the axis's double scale and its display text.
 */
namespace BrideVik.App.Charting
{
    public class AxisTickDescription
    {
        public double Value { get; }
        public string Text { get; }

        public AxisTickDescription(double value, string text)
        {
            Value = value;
            Text = text;
        }
    }
}
