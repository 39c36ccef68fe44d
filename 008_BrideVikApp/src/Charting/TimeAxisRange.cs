/*
 * An X range in one of two modes fixed by the constructor: Time holds start and end dates, and
 * Cycles holds start and end numbers. The fields of the other mode stay at their defaults. Min and
 * Max expose either mode as doubles on the chart's axis scale, and GetInterval gives the width in
 * hours or in raw units. ApplyMinInterval and ApplyMaxInterval change the range in place, while
 * the zoomer compares ranges by value with Equals.
 */
using System;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.Charting
{
    public class TimeAxisRange
    {
        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }
        public double StartValue { get; private set; }
        public double EndValue { get; private set; }

        public override bool Equals(object obj)
        {
            if (!(obj is TimeAxisRange other))
                return false;

            if (other.DisplayMode != DisplayMode)
                return false;

            if (other.StartDateTime != StartDateTime)
                return false;

            if (other.EndDateTime != EndDateTime)
                return false;

            if (other.StartValue != StartValue)
                return false;

            if (other.EndValue != EndValue)
                return false;

            return true;
        }

        /// <summary>
        /// Equal ranges have equal Min and Max, so hashing their sum stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (Min + Max).GetHashCode();
        }

        public double Min
        {
            get
            {
                if (DisplayMode == TimeAxisDisplayMode.Time)
                    return ChartDescriptionCreatorHelper.GetDoubleFromDateTime(StartDateTime);
                else
                    return StartValue;
            }
        }

        public double Max
        {
            get
            {
                if (DisplayMode == TimeAxisDisplayMode.Time)
                    return ChartDescriptionCreatorHelper.GetDoubleFromDateTime(EndDateTime);
                else
                    return EndValue;
            }
        }


        public double GetInterval()
        {
            if (DisplayMode == TimeAxisDisplayMode.Time)
            {
                // Time widths are measured in hours, the same unit the Apply methods use with
                // AddHours.
                return (EndDateTime - StartDateTime).TotalHours;
            }
            else
            {
                return EndValue - StartValue;
            }
        }

        /// <summary>
        /// Widens a range narrower than minInterval by moving the end forward and keeping the
        /// start; for example, Cycles 10..30 with 50 becomes 10..60.
        /// </summary>
        public void ApplyMinInterval(double minInterval)
        {
            if (minInterval <= 0) return;

            var interval = GetInterval();
            if (minInterval > interval)
            {
                if (DisplayMode == TimeAxisDisplayMode.Time)
                {
                    EndDateTime = StartDateTime.AddHours(minInterval);
                }
                else
                {
                    EndValue = StartValue + minInterval;
                }
            }
        }

        /// <summary>
        /// Narrows a range wider than maxInterval by moving the start forward and keeping the end;
        /// for example, Cycles 0..500 with 100 becomes 400..500. A Cycles start that would fall
        /// below zero is clamped to 0, so -100..50 with 100 ends as 0..50.
        /// </summary>
        public void ApplyMaxInterval(double maxInterval)
        {
            if (maxInterval <= 0) return;

            var interval = GetInterval();
            if (maxInterval < interval)
            {
                if (DisplayMode == TimeAxisDisplayMode.Time)
                {
                    StartDateTime = EndDateTime.AddHours(-maxInterval);
                }
                else
                {
                    StartValue = EndValue - maxInterval;

                    if (StartValue < 0)
                        StartValue = 0;
                }
            }
        }

        public TimeAxisDisplayMode DisplayMode { get; }

        public TimeAxisRange(DateTime start, DateTime end)
        {
            StartDateTime = start;
            EndDateTime = end;
            DisplayMode = TimeAxisDisplayMode.Time;
        }

        public TimeAxisRange(double start, double end)
        {
            StartValue = start;
            EndValue = end;
            DisplayMode = TimeAxisDisplayMode.Cycles;
        }

        /// <summary>
        /// End must be strictly after start, so a range with equal bounds is not valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (DisplayMode == TimeAxisDisplayMode.Time)
                {
                    return EndDateTime > StartDateTime;
                }
                else
                {
                    return EndValue > StartValue;
                }
            }
        }
    }
}
