/*
 * A chart is set up once through Initialize with the renderer, render size, selected series and
 * foreground color. Afterwards, positions are hit-tested to a series index or a chart point, a
 * legend layer is built for a hit point, and the desired height is derived from a width.
 */
using System.Collections.Generic;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Common surface of the drawable charts (axis and pie).
    /// </summary>
    public interface IDrawableChart
    {
        IEnumerable<DrawableObject> BaseDrawableObjects { get; }

        void Initialize(IRendererInfo rendererInfo, DrawableSize renderSize, int? selectedSeriesIndex, DrawableColor foregroundColor);

        int? GetHitSeriesIndex(DrawablePosition hitPosition);

        HitChartPoint GetHitChartPoint(DrawablePosition hitPosition);

        /// <summary>
        /// This overload starts from an already found hit point plus a series index instead of a
        /// position.
        /// </summary>
        HitChartPoint GetHitChartPoint(HitChartPoint hitChartPoint, int seriesIndex);

        IEnumerable<DrawableObject> CreateHitChartPointLegendLayer(HitChartPoint hitChartPoint);

        ChartHeight GetDesiredHeight(IRendererInfo rendererInfo, double desiredWidth);
    }
}
