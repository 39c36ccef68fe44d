using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents a configured button in a recipe table.
    /// </summary>
    [DataContract]
    public class RecipeTableButtonDescription
    {
        /// <summary>
        /// Gets or sets the type of the button.
        /// </summary>
        /// <value>
        /// The type of the button.
        /// </value>
        [DataMember]
        public RecipeTableButtonType ButtonType { get; set; }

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

        /// <summary>
        /// Gets or sets a value indicating whether the tradional view (all datasets view) table button is enabled/disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleAllDatasets { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the button is visible or not in the dataset display table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleDatasetDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the button is visible or not in the dataset edit table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleDatasetEdit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the button is visible or not in the dataset adjust table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleDatasetAdjust { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the button is visible or not in the active dataset display table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleActiveDatasetDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the button is visible or not in the active dataset edit table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleActiveDatasetEdit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the button is visible or not in the active dataset adjust table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleActiveDatasetAdjust { get; set; }
    }

    /// <summary>
    /// Represents a configured column in a recipe table.
    /// </summary>
    [DataContract]
    public class RecipeTableColumnDescription
    {
        /// <summary>
        /// Gets or sets the type of the column.
        /// </summary>
        /// <value>
        /// The type of the column.
        /// </value>
        [DataMember]
        public int ColumnType { get; set; }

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
    /// Represents a recipe table panel.
    /// </summary>
    [DataContract]
    public class RecipeTablePanelDescription : PanelBaseDescription, ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        /// <summary>
        /// Gets or sets the recipe types.
        /// </summary>
        /// <value>
        /// The recipe types.
        /// </value>
        [DataMember]
        public string[] RecipeTypes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the recipe type selector is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is recipe type selector is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsRecipeTypeSelectorVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the (dataset) folder selector is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is dataset folder selector is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsDatasetFolderSelectorVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the group selector is still visible on a single group.
        /// </summary>
        /// <value>
        /// <c>true</c> if the group selector is visible on a single group; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ShowGroupSelectorOnSingleGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the step selector is still visible on a single step.
        /// </summary>
        /// <value>
        /// <c>true</c> if the step selector is visible on a single step; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ShowStepSelectorOnSingleStep { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the display mode of the active dataset table is shown after its activation.
        /// </summary>
        /// <value>
        /// <c>true</c> if display mode is shown after activation; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ShowActiveDatasetDisplayAfterActivation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the group and step selector should be synchronized with highlighted process if it is availible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the group and step selector should be synchronized with highlighted process; <c>false</c> otherwise.
        /// </value>
        [DataMember]
        public bool SynchronizeSelectorsWithHighlightedProcess { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it's allowed to activate the last adjusted dataset without asking backend for the configured recipe type.
        /// </summary>
        /// <value>
        /// <c>true</c> if the last adjusted dataset can be activated without asking backend for the configured recipe typ; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsLastAdjustedDatasetOnActivationAllowed { get; set; }

        /// <summary>
        /// Gets or sets the parameter list columns.
        /// </summary>
        /// <value>
        /// The parameter list columns.
        /// </value>
        [DataMember]
        public RecipeTableParameterListColumnDescription[] ParameterListColumns { get; set; }

        /// <summary>
        /// Gets or sets the dataset list columns.
        /// </summary>
        /// <value>
        /// The dataset list columns.
        /// </value>
        [DataMember]
        public RecipeTableColumnDescription[] DatasetListColumns { get; set; }

        /// <summary>
        /// Gets or sets the buttons.
        /// </summary>
        /// <value>
        /// The buttons.
        /// </value>
        [DataMember]
        public RecipeTableButtonDescription[] Buttons { get; set; }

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
        /// Gets or sets the supported create dataset initialization types.
        /// </summary>
        /// <value>
        /// The supported create dataset initialization types.
        /// </value>
        [DataMember]
        public RecipeTableCreateDatasetInitializationType[] SupportedCreateDatasetInitializationTypes { get; set; }

        /// <summary>
        /// Gets or sets the input block description for this panel.
        /// </summary>
        /// <value>
        /// The input block description.
        /// </value>
        [DataMember]
        public InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }
    }

    /// <summary>
    /// Represents a configured column (banding) in the parameter list of a recipe table.
    /// </summary>
    [DataContract]
    public class RecipeTableParameterListColumnDescription : RecipeTableColumnDescription
    {
        /// <summary>
        /// Gets or sets a value indicating the banding is visible or not in the dataset display table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleDatasetDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the banding is visible or not in the dataset edit table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleDatasetEdit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the banding is visible or not in the dataset adjust table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleDatasetAdjust { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the banding is visible or not in the active dataset display table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleActiveDatasetDisplay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the banding is visible or not in the active dataset edit table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleActiveDatasetEdit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the banding is visible or not in the active dataset adjust table.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisibleActiveDatasetAdjust { get; set; }
    }
}
