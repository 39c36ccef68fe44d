using System.Windows;
using System.Windows.Controls;

namespace BrideVik;

/// <summary>
/// This class auto scrolls the DragOver event of the DataGrid
/// to support autoscrolling and to avoid that the dragging pauses
/// when the mouse has been paused over the autoscroll region.
/// </summary>
public class AutoScrollDragOverHandler : AutoScrollHandlerBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AutoScrollDragOverHandler"/> class.
    /// </summary>
    /// <param name="containerWithScrollViewer">The container that contains a ScrollViewer that will be auto-scrolled.</param>
    public AutoScrollDragOverHandler(FrameworkElement containerWithScrollViewer)
        : base(containerWithScrollViewer)
    {
        // Need to handle the PreviewDragOver event on this container, instead of the DataGrid.DragOver or Scrollviewer.DragOver events,
        // since these events are not always called when the mouse is within the AutoScroll region, even if the events bubble up.
        Container.PreviewDragOver += new DragEventHandler(this.M_Container_PreviewDragOver);
    }

    /// <summary>
    /// Handles the PreviewDragOver event of the Container control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
    private void M_Container_PreviewDragOver(object sender, DragEventArgs e)
    {
        // The position is relative to the container so it matches the edge bands measured in the
        // container's actual size.
        var position = e.GetPosition(Container);
        AutoScroll(position);
    }
}
