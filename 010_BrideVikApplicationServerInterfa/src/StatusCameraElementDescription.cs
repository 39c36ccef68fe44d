/*
 * Layout panel element holding a camera source string and visibility settings, serialized as a
 * data contract with no behavior of its own.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    public class StatusCameraElementDescription : LayoutPanelElementDescription
    {
        [DataMember()]
        public VisibilityDescription VisibilityDescription { get; set; }

        [DataMember()]
        public string CameraSource { get; set; }
   }
}
