using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrideVik
{
  /// <summary>
  /// Interaction logic for ThinTabSelectorScrollButton.xaml
  /// </summary>
  public partial class ThinTabSelectorScrollButton 
  {
    #region Static Members

    #region DependecyProperty - ScrollDirection Property

    /// <summary>
    /// ScrollDirection DependencyProperty.
    /// </summary>
    public static readonly DependencyProperty ScrollDirectionProperty =
        DependencyProperty.Register("ScrollDirection", typeof(ThinTabSelectorScrollDirectionType), typeof(ThinTabSelectorScrollButton), new PropertyMetadata(ThinTabSelectorScrollDirectionType.Left));

    #endregion
    #endregion
    #region Members

    /// <summary>
    /// Null until the Loaded handler builds the arrow, so RefreshAppearance checks it before
    /// setting its fill.
    /// </summary>
    Polygon m_Polygon;

    #endregion
    #region Events

    /// <summary>
    /// Raised when clicked.
    /// </summary>
    public event EventHandler Clicked;

    #endregion

    /// <summary>  
    /// Gets or sets the scroll direction.  
    /// </summary>  
    public ThinTabSelectorScrollDirectionType ScrollDirection
    {
      get => (ThinTabSelectorScrollDirectionType)GetValue(ScrollDirectionProperty);
      set => SetValue(ScrollDirectionProperty, value);
    }

    #region Constructors

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public ThinTabSelectorScrollButton()
    {
      InitializeComponent();

      // The arrow is built on Loaded because ScrollDirection set from XAML is only known after
      // construction.
      Loaded += TabScrollButton_Loaded;

      // Runs once here, so a later change of IsEnabled does not update the grid opacity.
      UpdateVisualization();
    }

    #endregion
    #region Methods

    /// <summary>
    /// Does nothing until the button sits inside a ThinTabSelector, so it is safe to call before
    /// the button is attached to one.
    /// </summary>
    internal void RefreshAppearance()
    {
      ThinTabSelector? tabSelector = ThinTabSelector.FindTabSelector(this);
      if (tabSelector is null)
      {
        return;
      }

      if (m_Polygon != null)
      {
        m_Polygon.Fill = tabSelector.UnselectedButtonStyle.Foreground;
      }

      // set the radius of the border of this scroll button
      Border.CornerRadius = new CornerRadius(tabSelector.TopCornerRadius, tabSelector.TopCornerRadius, 0, 0);

      // Background = Border's Background (it is defining the color of the arrow border)
      Border.Background = tabSelector.UnselectedButtonStyle.Background;

      // left margin to create a separation between the button and the arrows
      Margin = new Thickness(tabSelector.DistanceBetweenTabButtons + 1, 0, 0, 0);

      double bottomMargin = 0;
      // Only the angled style lifts the border, by the gap plus the line thickness, to keep it off
      // the horizontal line.
      if (tabSelector.StyleType == ThinTabSelectorStyleType.BlockSyle)
      {
        bottomMargin = tabSelector.DistanceBetweenTabButtons + tabSelector.HorizontalLineThickness;
      }

      // bottom margin to create a separation between the border of button and the selected / unselected button
      Border.Margin = new Thickness(0, 0, 0, bottomMargin);

      // sets the opacity of the arrows border
      Border.Opacity = GetOpacity(tabSelector.HoveringOpacity);
    }

    private void TabScrollButton_Loaded(object sender, RoutedEventArgs e)
    {
      // Unhooked first so a second Loaded, for example after re-parenting, does not add a second
      // arrow.
      Loaded -= TabScrollButton_Loaded;

      // A 7 by 14 triangle: points (0,0), (0,14), (7,7) point right; the mirrored set points left.
      double arrowWidth = 7;
      double arrowHeight = 14;

      List<Point> points = new List<Point>();

      if (ScrollDirection == ThinTabSelectorScrollDirectionType.Right)
      {
        points.Add(new Point(0, 0));
        points.Add(new Point(0, arrowHeight));
        points.Add(new Point(arrowWidth, arrowHeight / 2));
      }
      else
      {
        points.Add(new Point(arrowWidth, 0));
        points.Add(new Point(arrowWidth, arrowHeight));
        points.Add(new Point(0, arrowHeight / 2));
      }

      m_Polygon = new Polygon
      {
        Points = new PointCollection(points),
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
      };
      grid.Children.Add(m_Polygon);

      // Applies the selector colours now that the polygon exists.
      RefreshAppearance();
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);

      // Disabled buttons swallow the click without raising Clicked.
      if (IsEnabled)
      {
        Clicked?.Invoke(this, EventArgs.Empty);
      }
    }

    protected override void OnIsHoveringChanged()
    {
      base.OnIsHoveringChanged();

      RefreshAppearance();
    }

    private void UpdateVisualization()
    {
      if (!IsEnabled)
      {
        grid.Opacity = 0.6;
      }
      else
      {
        grid.Opacity = 1;
      }
    }

    #endregion
  }
}
