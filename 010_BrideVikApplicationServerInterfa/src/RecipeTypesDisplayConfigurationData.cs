using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents the display configuration of the recipe types.
    /// </summary>
    [DataContract]
    public class RecipeTypesDisplayConfigurationData
    {
        /// <summary>
        /// Gets or sets the recipe types.
        /// </summary>
        /// <value>
        /// The recipe types.
        /// </value>
        [DataMember]
        public RecipeTypeDisplayDescription[] RecipeTypes { get; set; }
    }
}
