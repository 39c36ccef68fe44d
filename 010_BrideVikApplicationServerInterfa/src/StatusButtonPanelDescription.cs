/*
 * Obsolete panel description that groups status buttons and status displays, with panel-wide flags
 * for the control PIN and always-unlocked input. It extends LayoutPanelDescription and stays a
 * data contract, so older view data that references it still deserializes.
 */
using System.Runtime.Serialization;


namespace BrideVik.ApplicationServer.Interfaces
{
    [DataContract]
    [System.Obsolete("Has been merged with StatusControlPanelDescription in 2018", false)]
    public class StatusButtonPanelDescription : LayoutPanelDescription
    {
        [DataMember()]
        [System.Obsolete("Moved to base class Aug 2017", false)]
        public int ColumnCount { get; set; }

        [DataMember()]
        [System.Obsolete("Moved to base class Aug 2017", false)]
        public int RowCount { get; set; }
        
        [DataMember()]
        public bool IsControlPinRequired { get; set; }

        [DataMember()]
        public bool IsInputAlwaysUnlocked { get; set; }
        
        /// <summary>
        /// Buttons and displays are serialized in two separate arrays. Order within each array is
        /// kept, but their interleaving with each other is not recorded.
        /// </summary>
        [DataMember()]
        public StatusButtonElementDescription[] StatusButtonElements { get; set; }
        
        [DataMember()]
        public StatusDisplayElementDescription[] StatusDisplayElements { get; set; }
    }
}
