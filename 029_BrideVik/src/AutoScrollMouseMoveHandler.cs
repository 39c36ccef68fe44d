using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BrideVik;

/// <summary>
/// This class auto scrolls the DataGrid if the the mouse is in the
/// autoscroll-region (defined by the name of the component) and
/// the mouse is captured.
/// </summary>
public class AutoScrollMouseMoveHandler : AutoScrollHandlerBase
{
    /// <summary>
    /// The timer that controls and handles the auto scroll.
    /// </summary>
    private readonly DispatcherTimer m_Timer;

    /// <summary>
    /// The capturedElement element.
    /// </summary>
    private readonly FrameworkElement m_CapturedElement;

    /// <summary>
    /// Creates this instance.
    /// </summary>
    /// <param name="containerWithScrollViewer">The container with a scrollviewer.</param>
    /// <param name="capturedElement">The element that have captured the mouse input.</param>
    /// <exception cref="ArgumentNullException">When the input is null</exception>
    public AutoScrollMouseMoveHandler(FrameworkElement containerWithScrollViewer, FrameworkElement capturedElement) :
        base(containerWithScrollViewer)
    {
        // Capture must already be held here; without it no timer starts and this instance never
        // scrolls.
        if (capturedElement is null) { throw new ArgumentNullException(nameof(capturedElement)); }

        // We need to capture the element otherwise the Mouse.GetPosition
        // returns values less than 0 and greater than the ActualHeight or ActualWidth
        m_CapturedElement = capturedElement;
        if (capturedElement.IsMouseCaptured)
        {
            // Mouse moves stop firing while the pointer rests, so a 50 ms timer polls the position
            // to keep scrolling.
            m_Timer = new DispatcherTimer(DispatcherPriority.Normal, m_CapturedElement.Dispatcher);
            m_Timer.Interval = TimeSpan.FromMilliseconds(50);
            m_Timer.Tick += this.TimerCallback;
            m_Timer.Start();

            m_CapturedElement.IsMouseCapturedChanged += this.M_CapturedElement_IsMouseCapturedChanged;
        }
    }

    /// <summary>
    /// Handling when the mouse is no longer over the DataGrid
    /// </summary>
    /// <param name="sender">The object where the event handler is attached.</param>
    /// <param name="e">The event data.</param>
    private void M_CapturedElement_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Any capture change, gain or loss, ends polling for good; a new handler is needed for the
        // next drag.
        m_Timer.Stop();
        m_CapturedElement.IsMouseCapturedChanged -= this.M_CapturedElement_IsMouseCapturedChanged;
    }

    /// <summary>
    /// The timer callback.
    /// </summary>
    /// <param name="sender">The object where the event handler is attached.</param>
    /// <param name="e">The event data.</param>
    private void TimerCallback(object? sender, EventArgs e)
    {
        // Valid only under capture; otherwise the position can lie outside the container's bounds.
        var position = Mouse.GetPosition(Container);
        AutoScroll(position);
    }
}
