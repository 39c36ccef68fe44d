using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideVik;
 
/// <summary>
/// Handlers set IsCanceled to true to suppress the current scroll step.
/// </summary>
public class CancelAutoScrollEventArgs : EventArgs
{ 
    public bool IsCanceled { get; set; }
}
 
/// <summary>
/// This class auto scrolls the provided container if the the mouse is moved
/// within the tolerance region inside the container.
/// </summary>
/// <remarks>
/// This is a controlled-component and not an autonomous one using attached properties
/// because an autonomous component would then again need to be smart enough to support
/// various scenarios like single mouse up, mouse down-move-up or drag and drop with
/// the tons of complexity on its back and therefore would be narrow in scenarios or
/// would be a huge beast in the end.
/// </remarks>
public abstract class AutoScrollHandlerBase
{
    /// <summary>
    /// The dead time in ms before the autoscroll starts.
    /// </summary>      
    public const int AutoScrollDeadTimeBeforeStartInMilliseconds = 500; // ms

    /// <summary>
    /// The default offset for one scroll operation.
    /// </summary>
    private const double m_DefaultOffset = 5.0;

    /// <summary>
    /// The distance to the border at which the autoscroll
    /// will start to scroll.
    /// </summary>
    private const double m_Tolerance = 60;

    /// <summary>
    /// The cached scroll viewer.
    /// </summary>
    private ScrollViewer? m_ScrollViewer;

    /// <summary>
    /// Indicates if the scrolling as started and is in the dead time (no scrolling).
    /// </summary>
    private bool m_IsWithinDeadTime;

    /// <summary>
    /// Last timestamp in ms of the last scrolling. When this value is exceeded
    /// the scrolling will start.
    /// </summary>
    private long m_LastTickCount;

    /// <summary>
    /// Gets the monitored container.
    /// </summary>
    public FrameworkElement Container { get; }

    public event EventHandler<CancelAutoScrollEventArgs>? CancelAutoScroll;

    /// <summary>
    /// Creates this instance.
    /// </summary>
    /// <param name="containerWithScrollViewer">The container with a scrollviewer.</param>
    protected AutoScrollHandlerBase(FrameworkElement containerWithScrollViewer)
    {
        Container = containerWithScrollViewer ?? throw new ArgumentNullException(nameof(containerWithScrollViewer));
    }

    /// <summary>
    /// Auto scrolls the specified position.
    /// </summary>
    protected async void AutoScroll(Point position)
    {
        // Avoids too early scrolling
        if (m_IsWithinDeadTime) { return; }

        // Checks if inside the tolerance region
        if (!IsMouseOverAutoscrollRegion(position)) { return; }
         
        // Any one handler setting IsCanceled stops this step; later handlers see the same args.
        if (CancelAutoScroll != null)
        {
            var eventArgs = new CancelAutoScrollEventArgs();
            CancelAutoScroll(this, eventArgs);
            if (eventArgs.IsCanceled)
            {
                return;
            }
        }

        // when seems to be the first scroll request, let the timer
        // grow in an system-independant way
        if (m_LastTickCount < SharedUtilities.GetTickCount64() - AutoScrollDeadTimeBeforeStartInMilliseconds)
        {
            m_IsWithinDeadTime = true;
            // The flag makes calls during the wait return early, so only one delay runs at a time;
            // the method is async void, so the caller does not wait.
            await Task.Delay(AutoScrollDeadTimeBeforeStartInMilliseconds);
            m_IsWithinDeadTime = false;

            m_LastTickCount = SharedUtilities.GetTickCount64();
            return;
        }

        PerformAutoScroll(position);
        // Each scroll refreshes the stamp, so continuous movement keeps the session alive.
        m_LastTickCount = SharedUtilities.GetTickCount64();
    }

    /// <summary>
    /// Performs the scroll operation.
    /// </summary>
    /// <param name="position">The position of the cursor</param>
    private void PerformAutoScroll(Point position)
    {
        var viewer = GetScrollViewer();
        if (viewer == null)
        {
            return;
        }

        // The closer the mouse is to the border, the higher the offset up to a maximum.
        var offsetFactorY = GetOffsetFactor(position.Y, Container.ActualHeight, m_Tolerance);
        // Base 5 times a factor of 2 to 60 gives 10 to 300 units per step.
        var offsetY = m_DefaultOffset * offsetFactorY;

        // Vertical and horizontal are handled independently, so a corner scrolls diagonally.
        if (position.Y < m_Tolerance)
        {
            viewer.ScrollToVerticalOffset(viewer.VerticalOffset - offsetY);
        }
        else if (position.Y > Container.ActualHeight - m_Tolerance)
        {
            viewer.ScrollToVerticalOffset(viewer.VerticalOffset + offsetY);
        }

        var offsetFactorX = GetOffsetFactor(position.X, Container.ActualWidth, m_Tolerance);
        var offsetX = m_DefaultOffset * offsetFactorX;

        if (position.X < m_Tolerance)
        {
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - offsetX);
        }
        else if (position.X > Container.ActualWidth - m_Tolerance)
        {
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + offsetX);
        }
    }

    /// <summary>
    /// Determines whether [is mouse over autoscroll region] [the specified sender].
    /// </summary>
    /// <param name="position">The position.</param>
    /// <returns>
    /// <c>true</c> if [is mouse over autoscroll region] [the specified sender]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsMouseOverAutoscrollRegion(Point position)
    {
        // Checks the vertical mouse position
        var y = position.Y;
        if (y < m_Tolerance)
        {
            return true;
        }
        if (y > Container.ActualHeight - m_Tolerance)
        {
            return true;
        }

        // Check the horizontal mouse position
        var x = position.X;
        if (x < m_Tolerance)
        {
            return true;
        }
        if (x > Container.ActualWidth - m_Tolerance)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the scroll viewer.
    /// </summary>
    /// <returns>The <see cref="ScrollViewer"/> if found. Otherwise <c>null</c>.</returns>
    private ScrollViewer? GetScrollViewer()
    {
        // Searched once and cached; a template change later keeps the old viewer.
        if (m_ScrollViewer == null)
        {
            m_ScrollViewer = GetFirstVisualChild<ScrollViewer>(Container);
        }

        return m_ScrollViewer;
    }

    /// <summary>
    /// Gets the first visual child of the given type.
    /// </summary>
    /// <typeparam name="T">The type of the child.</typeparam>
    /// <param name="depObj">The parent to search in.</param>
    /// <returns>The child. Otherwise <c>null</c>.</returns>
    private static T? GetFirstVisualChild<T>(DependencyObject depObj) where T : DependencyObject
    {
        if (depObj != null)
        {
            // Depth-first search: the first match in tree order wins, including matches nested in
            // earlier children.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject? child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                var childOfInterest = GetFirstVisualChild<T>(child!);
                if (childOfInterest != null)
                {
                    return childOfInterest;
                }
            }
        }

        return null;
    }      

    /// <summary>
    /// Gets the offset factor depending on the position and the total extent.
    /// </summary>
    /// <param name="pos">The position.</param>
    /// <param name="extent">The extent.</param>
    /// <param name="tolerance">The tolerance.</param>
    private static double GetOffsetFactor(double pos, double extent, double tolerance)
    {
        // Positions outside both edge bands keep factor 1.
        double offsetFactor = 1;

        if (pos < tolerance)
        {
            // Zero is treated as 1 to avoid division by zero; at pos 1 with tolerance 60 the
            // factor is 60, capped to 30.
            if (pos == 0)
            {
                pos = 1;
            }
            offsetFactor = tolerance / pos;
        }
        else if (pos > extent - tolerance && pos < extent)
        {
            if (extent - pos == 0)
            {
                pos--;
            }
            offsetFactor = tolerance / (extent - pos);
        }

        // The cap limits a step to 30 times 2 times 5, which is 300 units.
        if (offsetFactor > 30)
        {
            offsetFactor = 30;
        }
        // Doubled after capping: pos 30 in the band gives 60/30 = 2, returned as 4, so a step of
        // 20.
        return offsetFactor * 2;
    }
}
