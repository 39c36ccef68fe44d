using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// Represents the storage type of a recipe type.
    /// </summary>
    [DataContract]
    public class RecipeTypeStorageTypeDisplayDescription
    {
        /// <summary>
        /// Gets or sets the id value as string.
        /// </summary>
        /// <value>
        /// The id value as string.
        /// </value>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description text id.
        /// </summary>
        /// <value>
        /// The description text id.
        /// </value>
        [DataMember]
        public string TextId { get; set; }
    }
}
