using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents a path description.
    /// </summary>
    [DataContract]
    public class PathDescription
    {
        /// <summary>
        /// Gets or sets the start point.
        /// </summary>
        /// <value>
        /// The start point.
        /// </value>
        [DataMember]
        public PathPointDescription StartPoint { get; set; }

        /// <summary>
        /// Gets or sets the segments.
        /// </summary>
        /// <value>
        /// The segments.
        /// </value>
        [DataMember]
        public PathSegmentDescription[] Segments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is closed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is closed; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsClosed { get; set; }
    }

    /// <summary>
    /// Represents a point of a path.
    /// </summary>
    [DataContract]
    public class PathPointDescription
    {
        /// <summary>
        /// Gets or sets the X.
        /// </summary>
        /// <value>
        /// The X.
        /// </value>
        [DataMember]
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y.
        /// </summary>
        /// <value>
        /// The Y.
        /// </value>
        [DataMember]
        public double Y { get; set; }
    }

    /// <summary>
    /// Represents a segment of a path.
    /// </summary>
    [DataContract]
    public class PathSegmentDescription
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember]
        public PathSegmentType Type { get; set; }

        /// <summary>
        /// Gets or sets the destination point.
        /// </summary>
        /// <value>
        /// The destination point.
        /// </value>
        [DataMember]
        public PathPointDescription DestinationPoint { get; set; }
    }

    /// <summary>
    /// Represents a shape element of a layout panel.
    /// </summary>
    [DataContract]
    public class StatusShapeElementDescription : LayoutPanelElementDescription, ILayoutPanelElementDescriptionControlConfirmationSupport, ILayoutPanelElementDescriptionInputLockBehaviorSupport, ILayoutPanelElementDescriptionUserActionsSupport
    {
        /// <summary>
        /// Gets or sets the visibility description.
        /// </summary>
        /// <value>
        /// The visibility description.
        /// </value>
        [DataMember]
        public VisibilityDescription VisibilityDescription { get; set; }

        /// <summary>
        /// Gets or sets the input lock behavior description.
        /// </summary>
        /// <value>
        /// The input lock behavior description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// Gets or sets the control confirmation description.
        /// </summary>
        /// <value>
        /// The control confirmation description.
        /// </value>
        [DataMember]
        public ControlConfirmationDescription ControlConfirmationDescription { get; set; }

        /// <summary>
        /// Gets or sets the type of the shape.
        /// </summary>
        /// <value>
        /// The type of the shape.
        /// </value>
        [DataMember]
        public ShapeType ShapeType { get; set; }

        /// <summary>
        /// Gets or sets the type of the paint style.
        /// </summary>
        /// <value>
        /// The type of the paint style.
        /// </value>
        [DataMember]
        public PaintStyle PaintStyle { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        [DataMember]
        public PathDescription Path { get; set; }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        /// <value>
        /// The corner radius.
        /// </value>
        [DataMember]
        public CornerRadiusDescription CornerRadius { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether path shapes are pie enabled (creates slice(s) in a circle.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pie shape is enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsPieEnabled { get; set; }

        /// <summary>
        /// Gets or sets the start angle.
        /// </summary>
        /// <value>
        /// The start angle.
        /// </value>
        [DataMember]
        public double StartAngle { get; set; }

        /// <summary>
        /// Gets or sets the start angle data point.
        /// </summary>
        /// <value>
        /// The start angle data point.
        /// </value>
        [DataMember]
        public string StartAngleDataPoint { get; set; }

        /// <summary>
        /// Gets or sets the end angle.
        /// </summary>
        /// <value>
        /// The end angle.
        /// </value>
        [DataMember]
        public double EndAngle { get; set; }

        /// <summary>
        /// Gets or sets the end angle data point.
        /// </summary>
        /// <value>
        /// The end angle data point.
        /// </value>
        [DataMember]
        public string EndAngleDataPoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this mid-point of this arc should be included, if arcs are used.
        /// E.g. if you need a full circle, two arcs are used but the mid-point must be included to have a closed circle.
        /// </summary>
        /// <value>
        ///   <c>true</c> if mid-point of arc is included; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsArcMidPointIncluded { get; set; }

        /// <summary>
        /// Gets or sets the user event actions.
        /// </summary>
        /// <value>
        /// The user event actions.
        /// </value>
        [DataMember]
        public UserEventActionDescription[] UserEventActions { get; set; }
    }

    /// <summary>
    /// Represents a LanguageSwitcher element.
    /// </summary>
    [DataContract]
    public class LanguageSwitcherElementDescription : LayoutPanelElementDescription, ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        /// <summary>
        /// Gets or sets the visibility description.
        /// </summary>
        /// <value>
        /// The visibility description.
        /// </value>
        [DataMember]
        public VisibilityDescription VisibilityDescription { get; set; }

        /// <summary>
        /// Gets or sets the input lock behavior description.
        /// </summary>
        /// <value>
        /// The input lock behavior description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the use of line breaks (new lines) is allowed inside the LanguageSwitcher element.
        /// </summary>
        /// <value>
        /// <c>true</c> if line breaks are allowed; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLineBreakAllowed { get; set; }

        /// <summary>
        /// Gets or sets the type of the label.
        /// </summary>
        /// <value>
        /// The type of the label.
        /// </value>
        [DataMember]
        public LanguageSwitcherLabelType LabelType { get; set; }

        /// <summary>
        /// Gets or sets the text id.
        /// </summary>
        /// <value>
        /// The text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the symbol is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the symbol is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsSymbolVisible { get; set; }

        /// <summary>
        /// Gets or sets the symbol icon id.
        /// </summary>
        /// <value>
        /// The symbol icon id.
        /// </value>
        [DataMember]
        public string SymbolId { get; set; }
    }

    /// <summary>
    /// Represents a ScanButton element.
    /// </summary>
    [DataContract]
    public class ScanButtonElementDescription : LayoutPanelElementDescription, ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        /// <summary>
        /// Gets or sets the visibility description.
        /// </summary>
        /// <value>
        /// The visibility description.
        /// </value>
        [DataMember]
        public VisibilityDescription VisibilityDescription { get; set; }

        /// <summary>
        /// Gets or sets the input lock behavior description.
        /// </summary>
        /// <value>
        /// The input lock behavior description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the use of line breaks (new lines) is allowed inside the ScanButton element.
        /// </summary>
        /// <value>
        /// <c>true</c> if line breaks are allowed; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLineBreakAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the text is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsTextVisible { get; set; }

        /// <summary>
        /// Gets or sets the text id.
        /// </summary>
        /// <value>
        /// The text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the symbol is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the symbol is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsSymbolVisible { get; set; }

        /// <summary>
        /// Gets or sets the symbol icon id.
        /// </summary>
        /// <value>
        /// The symbol icon id.
        /// </value>
        [DataMember]
        public string SymbolId { get; set; }

        /// <summary>
        /// Gets or sets the scanned value data point address.
        /// </summary>
        /// <value>
        /// The scanned value data point address.
        /// </value>
        [DataMember]
        public string ScannedValueDataPoint { get; set; }

        /// <summary>
        /// Gets or sets the scan value on cancel.
        /// </summary>
        /// <value>
        /// The scan value on cancel.
        /// </value>
        [DataMember]
        public string ScanValueOnCancel { get; set; }

        /// <summary>
        /// Gets or sets the before scan set value description (write values to Data Points).
        /// </summary>
        /// <value>
        /// The before scan set value description.
        /// </value>
        [DataMember]
        public SetValueDescription BeforeScanSetValue { get; set; }

        /// <summary>
        /// Gets or sets the after scan succeeded set value description (write values to Data Points).
        /// </summary>
        /// <value>
        /// The after scan succeeded set value description.
        /// </value>
        [DataMember]
        public SetValueDescription AfterScanSucceededSetValue { get; set; }

        /// <summary>
        /// Gets or sets the after scan canceled set value description (write values to Data Points).
        /// </summary>
        /// <value>
        /// The after scan canceled set value description.
        /// </value>
        [DataMember]
        public SetValueDescription AfterScanCanceledSetValue { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the view to open after a successful scan.
        /// </summary>
        /// <value>
        /// The identifier of the view.
        /// </value>
        [DataMember]
        public string AfterScanSucceededViewId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the view should be opened and ignored in the view
        /// navigation stack (Go Back functionality).
        /// </summary>
        /// <value>
        ///   <c>true</c> if view should be opened and ignored in the view navigation stack; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool AfterScanIsViewNavigationStackIgnored { get; set; }

        /// <summary>
        /// Gets or sets the scan prefix.
        /// </summary>
        /// <value>
        /// The scan prefix.
        /// </value>
        [DataMember]
        public string ScanPrefix { get; set; }

        /// <summary>
        /// Gets or sets the scan suffix.
        /// </summary>
        /// <value>
        /// The scan suffix.
        /// </value>
        [DataMember]
        public string ScanSuffix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scan prefix and suffix should be included in scanned (result) value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the scan prefix and suffix should be included in scanned value; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IncludePrefixAndSuffixInScannedValue { get; set; }
    }

    /// <summary>
    /// Represents a simple system button element.
    /// </summary>
    [DataContract]
    public class SimpleSystemButtonElementDescription : LayoutPanelElementDescription, ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        /// <summary>
        /// Gets or sets the visibility description.
        /// </summary>
        /// <value>
        /// The visibility description.
        /// </value>
        [DataMember]
        public VisibilityDescription VisibilityDescription { get; set; }

        /// <summary>
        /// Gets or sets the input lock behavior description.
        /// </summary>
        /// <value>
        /// The input lock behavior description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the use of line breaks (new lines) is allowed inside the SimpleSystemButton element.
        /// </summary>
        /// <value>
        /// <c>true</c> if line breaks are allowed; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLineBreakAllowed { get; set; }

        /// <summary>
        /// Gets or sets the type of the button.
        /// </summary>
        /// <value>
        /// The type of the button.
        /// </value>
        [DataMember]
        public SimpleSystemButtonType ButtonType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the text is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsTextVisible { get; set; }

        /// <summary>
        /// Gets or sets the text id.
        /// </summary>
        /// <value>
        /// The text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the symbol is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the symbol is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsSymbolVisible { get; set; }

        /// <summary>
        /// Gets or sets the symbol icon id.
        /// </summary>
        /// <value>
        /// The symbol icon id.
        /// </value>
        [DataMember]
        public string SymbolId { get; set; }
    }

    /// <summary>
    /// Holds the data for the user event and action.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("{ToString()}")]
    public class UserEventActionDescription
    {
        /// <summary>
        /// Gets or sets the type of the user event.
        /// </summary>
        /// <value>
        /// The type of the user event.
        /// </value>
        [DataMember]
        public UserEventType UserEventType { get; set; }

        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        /// <value>
        /// The type of the action.
        /// </value>
        [DataMember]
        public UserEventActionType ActionType { get; set; }

        /// <summary>
        /// Gets or sets the data point set value (write value action configuration).
        /// </summary>
        /// <value>
        /// The data point set value.
        /// </value>
        [DataMember]
        public SetValueDescription DataPointSetValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the view should be opened and ignored in the view
        /// navigation stack (Go Back functionality).
        /// </summary>
        /// <value>
        ///   <c>true</c> if view should be opened and ignored in the view navigation stack; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsViewNavigationStackIgnored { get; set; }

        /// <summary>
        /// Gets or sets the view id.
        /// </summary>
        /// <value>
        /// The view id.
        /// </value>
        [DataMember]
        public string ViewId { get; set; }

        /// <summary>
        /// Gets or sets the configuration mode for the URL.
        /// </summary>
        /// <value>
        /// The configuration mode.
        /// </value>
        [DataMember]
        public ConfigurationMode UrlConfigurationMode { get; set; }

        /// <summary>
        /// Gets or sets the data point containing the URL that identifies the URL to open in the HTTP client.
        /// </summary>
        /// <value>
        /// The data point containing the URL.
        /// </value>
        [DataMember]
        public string UrlDataPoint { get; set; }

        /// <summary>
        /// Gets or sets the URL to open in the HTTP client.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the alive trigger is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if the alive trigger is enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsAliveTriggerEnabled { get; set; }

        /// <summary>
        /// Gets or sets the alive trigger data point set value.
        /// </summary>
        /// <value>
        /// The alive trigger data point set value.
        /// </value>
        [DataMember]
        public SetValueDescription AliveTriggerDataPointSetValue { get; set; }

        /// <summary>
        /// Gets or sets the alive trigger time in milliseconds.
        /// </summary>
        /// <value>
        /// The alive trigger time in milliseconds.
        /// </value>
        [DataMember]
        public int AliveTriggerTimeInMilliseconds { get; set; }

        // Note: Do not remove this property since it's used in existing configurations.
        //       This property is replaced by ControlConfirmationDescription in ILayoutPanelElementDescriptionControlConfirmationSupport.
        /// <summary>
        /// Gets or sets a value indicating whether the event actions are executed after entering a valid control PIN.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the event actions are executed after entering a valid control PIN; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [Obsolete]
        public bool IsControlPinRequired { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This text is what the DebuggerDisplay attribute on the class shows in the debugger.
            // It includes only the event type and the action type, so two descriptions that differ
            // only in view id, URL, set value or alive-trigger settings look the same there. The
            // type name comes first with nothing in between, so an instance gives text such as
            // "UserEventActionDescriptionUserEventType=X, ActionType=Y", where X and Y are the
            // enum member names. Enum values that have no named member appear as their numbers.
            return nameof(UserEventActionDescription) + $"UserEventType={UserEventType}, ActionType={ActionType}";
        }
    }
}
