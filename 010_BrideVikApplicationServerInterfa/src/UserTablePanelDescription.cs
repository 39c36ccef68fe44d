using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents a login button element.
    /// </summary>
    [DataContract]
    public class LoginButtonElementDescription : LayoutPanelElementDescription, ILayoutPanelElementDescriptionInputLockBehaviorSupport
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
        /// Gets or sets a value indicating whether the use of line breaks (new lines) is allowed inside the LoginButton element.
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
        public LoginButtonType LoginButtonType { get; set; }

        /// <summary>
        /// Gets or sets the type of the logged in label.
        /// </summary>
        /// <value>
        /// The type of the logged in label.
        /// </value>
        [DataMember]
        public LoginButtonLoggedInLabelType LoggedInLabelType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the logged out label is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the logged out label is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLoggedOutLabelVisible { get; set; }

        /// <summary>
        /// Gets or sets the logged out text id.
        /// </summary>
        /// <value>
        /// The logged out text id.
        /// </value>
        [DataMember]
        public string LoggedOutTextId { get; set; }

        /// <summary>
        /// Gets or sets the logged in text id.
        /// </summary>
        /// <value>
        /// The logged in text id.
        /// </value>
        [DataMember]
        public string LoggedInTextId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the logged out symbol is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the logged out symbol is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLoggedOutSymbolVisible { get; set; }

        /// <summary>
        /// Gets or sets the logged out symbol icon id.
        /// </summary>
        /// <value>
        /// The logged out symbol icon id.
        /// </value>
        [DataMember]
        public string LoggedOutSymbolId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the logged in symbol is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the logged in symbol is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLoggedInSymbolVisible { get; set; }

        /// <summary>
        /// Gets or sets the logged in symbol icon id.
        /// </summary>
        /// <value>
        /// The logged in symbol icon id.
        /// </value>
        [DataMember]
        public string LoggedInSymbolId { get; set; }

        /// <summary>
        /// Gets or sets the type of the logged in click action.
        /// </summary>
        /// <value>
        /// The type of the logged in click action.
        /// </value>
        [DataMember]
        public LoginButtonLoggedInActionType LoggedInClickActionType { get; set; }

        /// <summary>
        /// Gets or sets the type of the logged out click action.
        /// </summary>
        /// <value>
        /// The type of the logged out click action.
        /// </value>
        [DataMember]
        public LoginButtonLoggedOutActionType LoggedOutClickActionType { get; set; }

        /// <summary>
        /// Gets or sets the input lock behavior description.
        /// </summary>
        /// <value>
        /// The input lock behavior description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }
    }

    /// <summary>
    /// Represents a configured button in a user table.
    /// </summary>
    [DataContract]
    public class UserTableButtonDescription
    {
        /// <summary>
        /// Gets or sets the type of the button.
        /// </summary>
        /// <value>
        /// The type of the button.
        /// </value>
        [DataMember]
        public UserTableButtonType ButtonType { get; set; }

        /// <summary>
        /// Gets or sets the table content type.
        /// </summary>
        /// <value>
        /// The table content type.
        /// </value>
        [DataMember]
        public TableButtonContentType TableContentType { get; set; }

        /// <summary>
        /// Gets or sets the tile content type.
        /// </summary>
        /// <value>
        /// The tile content type.
        /// </value>
        [DataMember]
        public TableButtonContentType TileContentType { get; set; }

        /// <summary>
        /// Gets or sets the text identifier.
        /// </summary>
        /// <value>
        /// The text identifier.
        /// </value>
        [DataMember]
        public string TextId { get; set; }
    }

    /// <summary>
    /// Represents a configured column in a user table.
    /// </summary>
    [DataContract]
    public class UserTableColumnDescription
    {
        /// <summary>
        /// Gets or sets the type of the column.
        /// </summary>
        /// <value>
        /// The type of the column.
        /// </value>
        [DataMember]
        public UserTableColumnType ColumnType { get; set; }

        /// <summary>
        /// Gets or sets the text id.
        /// </summary>
        /// <value>
        /// The text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }

        /// <summary>
        /// Gets or sets the type of the horizontal header alignment.
        /// </summary>
        /// <value>
        /// The type of the horizontal header alignment.
        /// </value>
        [DataMember]
        public HorizontalAlignmentType HorizontalHeaderAlignment { get; set; }

        /// <summary>
        /// Gets or sets the type of the horizontal cell alignment.
        /// </summary>
        /// <value>
        /// The type of the horizontal cell alignment.
        /// </value>
        [DataMember]
        public HorizontalAlignmentType HorizontalCellAlignment { get; set; }

        /// <summary>
        /// Gets or sets the type of the width grid unit.
        /// </summary>
        /// <value>
        /// The type of the width grid unit.
        /// </value>
        [DataMember]
        public LayoutGridUnitType WidthGridUnitType { get; set; }

        /// <summary>
        /// Gets or sets the width value.
        /// </summary>
        /// <value>
        /// The width value.
        /// </value>
        [DataMember]
        public double WidthValue { get; set; }
    }

    /// <summary>
    /// Represents a user table panel.
    /// </summary>
    [DataContract]
    public class UserTablePanelDescription : PanelBaseDescription, ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        [DataMember]
        public UserTableColumnDescription[] Columns { get; set; }

        /// <summary>
        /// Gets or sets the buttons.
        /// </summary>
        /// <value>
        /// The buttons.
        /// </value>
        [DataMember]
        public UserTableButtonDescription[] Buttons { get; set; }

        /// <summary>
        /// Gets or sets the type of the layout mode.
        /// </summary>
        /// <value>
        /// The type of the layout mode.
        /// </value>
        [DataMember]
        public TableLayoutMode LayoutMode { get; set; }

        /// <summary>
        /// Gets or sets the width of the layout breakpoint.
        /// </summary>
        /// <value>
        /// The width of the layout breakpoint.
        /// </value>
        [DataMember]
        public double LayoutBreakpointWidth { get; set; }

        /// <summary>
        /// Gets or sets the input block description for this panel.
        /// </summary>
        /// <value>
        /// The input block description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }
    }
}
