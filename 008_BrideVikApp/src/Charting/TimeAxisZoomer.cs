/*
 * Keeps a stack of zoom levels for one axis chart, where an empty stack means the unzoomed view
 * built from the chart description. ZoomIn halves the current width around the hit point or the
 * middle. It pushes the result only if several checks pass and returns the range to show. ZoomOut
 * pops one level and ZoomDefault clears all levels. The display mode given at construction only
 * decides how the first level is read from the chart's horizontal axis; later steps follow the
 * mode of the range on top.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.Charting
{
    public class TimeAxisZoomer
    {
        private readonly Stack<TimeAxisRange> m_ZoomLevels;
        private readonly TimeAxisDisplayMode m_DisplayMode;

        public bool IsZoomed => m_ZoomLevels.Count > 0;

        public TimeAxisRange CurrentRange
        {
            get
            {
                if (m_ZoomLevels.Count == 0)
                    return null;

                return m_ZoomLevels.Peek();
            }
        }

        public TimeAxisZoomer(TimeAxisDisplayMode displayMode)
        {
            m_DisplayMode = displayMode;
            m_ZoomLevels = new Stack<TimeAxisRange>();
        }

        /// <summary>
        /// A rejected step leaves the stack unchanged and returns CurrentRange, which is null when
        /// not yet zoomed. The IsValid rejection is the exception, because it returns the starting
        /// range instead. The chart must be an AxisDrawableChart, or the cast throws
        /// InvalidCastException. chartPoint may be null, which zooms into the centre.
        /// </summary>
        public TimeAxisRange ZoomIn(IDrawableChart drawableChart, HitChartPoint chartPoint)
        {
            if (drawableChart == null)
            {
                throw new ArgumentNullException(nameof(drawableChart));
            }

            AxisDrawableChart axisChart = (AxisDrawableChart)drawableChart;

            // Get current range
            TimeAxisRange currentRange;
            // Before the first zoom, the start range is rebuilt from the drawn horizontal axis; in
            // Time mode its doubles are turned back into dates.
            if (CurrentRange == null)
            {
                if (m_DisplayMode == TimeAxisDisplayMode.Time)
                    currentRange = new TimeAxisRange(ChartDescriptionCreatorHelper.GetDateTimeFromDouble(axisChart.Description.HorizontalAxis.Min), ChartDescriptionCreatorHelper.GetDateTimeFromDouble(axisChart.Description.HorizontalAxis.Max));
                else
                    currentRange = new TimeAxisRange(axisChart.Description.HorizontalAxis.Min, axisChart.Description.HorizontalAxis.Max);
            }
            else
            {
                currentRange = CurrentRange;
            }           


            // Calculate new range
            var zoomedRange = GetZoomedRange(currentRange, chartPoint);

            // Zooming stops once fewer than two points of a single series would remain visible.
            if (!HasChartPointsWithinRange(zoomedRange, (AxisDrawableChart)drawableChart))
            {
                return CurrentRange;
            }

            // EnsureSystemMinInterval returns a different range only when this one is below the
            // minimum span, so any change means the step is refused; for example, Cycles 100..104
            // would be widened.
            if (!AxisChartDescriptionCreator.EnsureSystemMinInterval(zoomedRange).Equals(zoomedRange))
            {
                return CurrentRange;
            }

            if (!zoomedRange.IsValid)
            {
                return currentRange;
            }

            // Push new range
            m_ZoomLevels.Push(zoomedRange);

            return zoomedRange;
        }

        /// <summary>
        /// Needs two points of the same series inside the range, with inclusive bounds. The counter
        /// restarts for each series, so one point in each of two series is not enough. Timestamped
        /// points are compared by date and others by X, and a null range counts every point.
        /// </summary>
        private bool HasChartPointsWithinRange(TimeAxisRange zoomedRange, AxisDrawableChart drawableChart)
        {
            foreach (var serie in drawableChart.Description.ChartSeries)
            {
                int counter = 0;
                foreach (var chartPoint in serie.ChartPoints)
                {
                    bool isChartPointWithinRange = true;

                    if (zoomedRange != null)
                    {
                        if (chartPoint.HasTimeStamp)
                        {
                            if (zoomedRange.StartDateTime > chartPoint.TimeStamp)
                            {
                                isChartPointWithinRange = false;
                            }

                            if (zoomedRange.EndDateTime < chartPoint.TimeStamp)
                            {
                                isChartPointWithinRange = false;
                            }
                        }
                        else
                        {
                            if (zoomedRange.StartValue > chartPoint.X)
                            {
                                isChartPointWithinRange = false;
                            }

                            if (zoomedRange.EndValue < chartPoint.X)
                            {
                                isChartPointWithinRange = false;
                            }
                        }
                    }

                    if (isChartPointWithinRange)
                    {
                        counter++;
                        if (counter == 2)
                        {
                            // have enough points, we are done
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The new range is half as wide as the current one, centred on mid and then slid back
        /// inside the current range. Cycles example: 0..100 hit at X=10 gives -15..35, which shifts
        /// to 0..50. Hit at 95, it gives 70..120, which shifts to 50..100.
        /// </summary>
        private TimeAxisRange GetZoomedRange(TimeAxisRange currentRange, HitChartPoint chartPoint)
        {
            // Calculate new range. Cut half of timeinterval, halfed for each of start and end point
            if (currentRange.DisplayMode == TimeAxisDisplayMode.Cycles)
            {
                var interval = currentRange.EndValue - currentRange.StartValue;
                var cutInterval = interval * 0.5;
                var mid = (chartPoint == null) ? currentRange.StartValue + (interval / 2.0) : chartPoint.ChartPoint.X;

                double start = mid - (cutInterval / 2.0);
                double end = mid + (cutInterval / 2.0);

                if (start < currentRange.StartValue)
                {
                    start = currentRange.StartValue;
                    end = start + cutInterval;
                }

                if (end > currentRange.EndValue)
                {
                    end = currentRange.EndValue;
                    start = end - cutInterval;
                }

                return new TimeAxisRange(start, end);
            }
            else if (currentRange.DisplayMode == TimeAxisDisplayMode.Time)
            {
                // DateTime arithmetic past DateTime.MinValue or MaxValue throws; any exception
                // here returns the current range unchanged as the result.
                try
                {
                    var interval = currentRange.EndDateTime - currentRange.StartDateTime;
                    // cutInterval is the new width and halfsHalf is half of that, so start and end
                    // sit a quarter of the old width either side of mid.
                    var cutInterval = new TimeSpan((long)(interval.Ticks * 0.5));
                    var timeIntervalHalf = new TimeSpan((long)(interval.Ticks * 0.5));
                    var mid = (chartPoint == null) ? currentRange.StartDateTime + timeIntervalHalf : chartPoint.ChartPoint.TimeStamp;

                    var halfsHalf = new TimeSpan((long)(cutInterval.Ticks * 0.5));

                    DateTime start = mid - halfsHalf;
                    DateTime end = mid + halfsHalf;

                    if (start < currentRange.StartDateTime)
                    {
                        start = currentRange.StartDateTime;
                        end = start + cutInterval;
                    }

                    if (end > currentRange.EndDateTime)
                    {
                        end = currentRange.EndDateTime;
                        start = end - cutInterval;
                    }

                    return new TimeAxisRange(start, end);
                }
                catch (Exception)
                {
                    // Out of max bounds
                    return currentRange;
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the level that was removed, not the one now shown, and returns null when not
        /// zoomed. Afterwards CurrentRange gives the level below, or null for the unzoomed view.
        /// </summary>
        public TimeAxisRange ZoomOut()
        {
            // Pop last range
            if (m_ZoomLevels.Count > 0)
            {
                return m_ZoomLevels.Pop();
            }

            return null;
        }

        /// <summary>
        /// Returns to the unzoomed view, so CurrentRange becomes null and IsZoomed false.
        /// </summary>
        public void ZoomDefault()
        {
            // Clear
            m_ZoomLevels.Clear();
        }
    }
}
