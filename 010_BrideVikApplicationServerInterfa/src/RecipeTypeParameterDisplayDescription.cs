using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents the display description item for a parameter of a recipe type.
    /// </summary>
    [DataContract]
    public class RecipeTypeParameterDisplayDescription
    {
        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        /// <value>
        /// The parameter name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the text id.
        /// </summary>
        /// <value>
        /// The text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }

        /// <summary>
        /// Gets or sets the info text id.
        /// </summary>
        /// <value>
        /// The info text id.
        /// </value>
        [DataMember]
        public string InfoTextId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is header.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is header; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsHeader { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is without input.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is without input; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsWithoutInput { get; set; }

        /// <summary>
        /// Gets or sets the type of the display.
        /// </summary>
        /// <value>
        /// The type of the display.
        /// </value>
        [DataMember]
        public RecipeTypeParameterDisplayType DisplayType { get; set; }

        /// <summary>
        /// Gets or sets the type of the display status text.
        /// </summary>
        /// <value>
        /// The type of the display status text.
        /// </value>
        [DataMember]
        public string DisplayStatusTextType { get; set; }

        /// <summary>
        /// Gets or sets the number of decimals.
        /// </summary>
        /// <value>
        /// The number of decimals.
        /// </value>
        [DataMember]
        public int NumberOfDecimals { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        [DataMember]
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        [DataMember]
        public double MinValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        [DataMember]
        public double MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>
        /// The default value.
        /// </value>
        [DataMember]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the actual value.
        /// </summary>
        /// <value>
        /// The actual value.
        /// </value>
        [DataMember]
        public string ActualValueDataPoint { get; set; }

        /// <summary>
        /// Gets or sets the load value.
        /// </summary>
        /// <value>
        /// The load value (one or two data points).
        /// </value>
        [DataMember]
        public string[] LoadDataPoints { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is always hidden in the recipe table.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is always hidden in the recipe table; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsAlwaysHiddenInActiveDatasetDisplay { get; set; }

        /// <summary>
        /// Gets or sets the highlighting description.
        /// </summary>
        /// <value>
        /// The highlighting description.
        /// </value>
        [DataMember]
        public ConditionDescription ProcessHighlightingDescription { get; set; }

        /// <summary>
        /// Gets or sets the visibility by data point description.
        /// </summary>
        /// <value>
        /// The visibility by data point description.
        /// </value>
        [DataMember]
        public ConditionDescription VisibilityByDataPointDescription { get; set; }

        /// <summary>
        /// Gets or sets the visibility by parameter description.
        /// </summary>
        /// <value>
        /// The visibility by parameter description.
        /// </value>
        [DataMember]
        public ConditionDescription VisibilityByParameterDescription { get; set; }
    }
}
