/*
 * A single plotted value whose X comes from one of three sources chosen by the constructor: an
 * explicit number, a category label or a timestamp. X always resolves to a double. Label points
 * map to Index + 1 and timestamp points to GetDoubleFromDateTime, so all kinds share the scale
 * used by TimeAxisRange and the axis descriptions. HasTimeStamp is true only when neither a label
 * nor a number was given. Label throws NotSupportedException for numeric points, and TimeStamp
 * holds default(DateTime) for non-timestamp points.
 */
using System;

namespace BrideVik.App.Charting
{
    public class ChartPoint
    {
        private double? m_X;
        private readonly ChartLabelDescription m_Label;
        private readonly DateTime m_TimeStamp;

        public double Y { get; }
        public string Color
        {
            get
            {
                if (m_Label != null)
                    return m_Label.Color;

                return null;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return m_TimeStamp;
            }
        }

        public double X
        {
            get
            {
                if (m_Label != null)
                    return m_Label.Index + 1;

                if (m_X != null)
                    return m_X.Value;

                return ChartDescriptionCreatorHelper.GetDoubleFromDateTime(m_TimeStamp);
            }
        }

        public bool HasTimeStamp
        {
            get
            {
                return m_Label == null && m_X == null;
            }
        }

        public bool HasLabel
        {
            get
            {
                return m_Label != null;
            }
        }

        public ChartLabelDescription Label
        {
            get
            {
                if (m_X != null)
                    throw new NotSupportedException("Use X here");

                return m_Label;
            }
        }

        public ChartPoint(double x, double y)
        {
            m_X = x;
            Y = y;
        }

        public ChartPoint(ChartLabelDescription label, double y)
        {
            m_Label = label;
            Y = y;
        }

        public ChartPoint(DateTime timeStamp, double y)
        {
            m_TimeStamp = timeStamp;
            Y = y;
        }
    }
}
