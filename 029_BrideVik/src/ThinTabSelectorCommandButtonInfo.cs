using System;

namespace BrideVik
{
  /// <summary>
  /// Object describing a single button. 
  /// </summary>
  public sealed class ThinTabSelectorCommandButtonInfo
  {
    #region Constructors

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="id">Text that is used to reference this button, i.e. a Stategory.</param>
    /// <param name="content">The display of the button. Use a string or a usercontrol.
    /// </param>
    public ThinTabSelectorCommandButtonInfo(string id, object content, bool isEnabled = true, bool isChecked = false, ThinTabSelectorCommandButtonPositionType positionType = ThinTabSelectorCommandButtonPositionType.Right)
    {
      // Values are captured once; the properties have no setters, so a changed state needs a new
      // instance.
      Id = id;
      Content = content;
      IsEnabled = isEnabled;
      IsChecked = isChecked;
      // The position defaults to Right when the caller gives none.
      PositionType = positionType;
    }

    #endregion
    #region Public Properties

    /// <summary>
    /// Gets the id.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Gets a value indicating whether the button is enabled or disabled.
    /// </summary>
    public bool IsEnabled { get; }

    /// <summary>
    /// Gets a value indicating whether the button is checked or unchecked.
    /// </summary>
    public bool IsChecked { get; }

    /// <summary>
    /// Gets the content to display on the button.
    /// </summary>
    public object Content { get; }

    /// <summary>
    /// Gets the position of the button on the tab selector.
    /// </summary>
    public ThinTabSelectorCommandButtonPositionType PositionType { get; }

    #endregion
  }
}
