/*
 * Describes a view frame: an id, item appearances, screen-group containers and a polymorphic
 * ViewFrameElements array, serialized as a data contract. Unlike ViewDescription, it resolves
 * element types from its own fixed list in GetKnownTypes rather than from DescriptionUtilities.
 */
using System;
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class ViewFrameDescription : IScreenGroupAwareLayoutContainerDescription 
    {

        [DataMember()]
        public string Id { get; set; }

        [DataMember()]
        public ItemAppearanceDescription[] ItemAppearances { get; set; }

        [DataMember()]
        public ScreenGroupContainerDescription[] ScreenGroupContainers { get; set; }

        [DataMember()]
        public ILayoutPanelElementDescription[] ViewFrameElements { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to LayoutContainerSupport in 2021 -> screen-aware", false)]
        public MarginDescription InnerMargin { get; set; }


        /// <summary>
        /// The serializer looks this method up by name through the KnownType attribute. Only the
        /// thirteen types listed here, plus any the serializer knows by other means, can appear in
        /// ViewFrameElements. A new element type used in frames has to be added to this list as
        /// well.
        /// </summary>
        private static Type[] GetKnownTypes()
        {
                return new Type[]
                {
                    typeof(StatusControlElementDescription),
                    typeof(StatusDisplayElementDescription),
                    typeof(StatusButtonElementDescription),
                    typeof(StatusImageElementDescription),
                    typeof(StatusHyperlinkElementDescription),
                    typeof(StatusTemplateElementDescription),
                    typeof(ViewReferenceDescription),
                    typeof(ViewPlaceHolderElementDescription),
                    typeof(MessageListPanelDescription),
                    typeof(MessageStatusElementDescription),
                    typeof(ChartPanelDescription),
                    typeof(StatusControlPanelDescription),
                    typeof(StatusShapeElementDescription)
                };
          }
    }
}
