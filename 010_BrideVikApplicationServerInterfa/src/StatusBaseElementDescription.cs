/*
 * Data contract for a status element, carrying an Id, an appearance element name, item appearances
 * and two obsolete layout fields. It is the base of StatusImageLabelElementDescription.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusBaseElementDescription : IObjectIdSupport
    {
        [DataMember()]
        public string Id { get; set; }
        
        /// <summary>
        /// Obsolete members stay DataMembers, so the serializer still reads and writes them. The
        /// false flag makes using them a compiler warning, not an error.
        /// </summary>
        [DataMember()]
        [System.Obsolete("2.4.2.2: Apr. 2020: LayoutElementDescription.FlowIndex", false)]
        public int PositionIndex { get; set; }

        [DataMember()]
        [System.Obsolete("2.6: Feb 2021, now in appearance", false)]
        public BorderDescription BorderDescription { get; set; }

        [DataMember()]
        public string AppearanceElementName { get; set; }
        
        [DataMember()]
        public ItemAppearanceDescription[] ItemAppearances { get; set; }
    }
}
