/*
 * Holds the effect settings of an appearance: shadow, transparency, a transparency override for
 * the disabled state, and a restricted input mode with its hatching color.
 */
using System.Runtime.Serialization;

namespace BrideVik.ApplicationServer.Interfaces
{
  [DataContract]
  public class EffectsAppearanceDescription
  {
    [DataMember]
    public bool? Shadow { get; set; }
    [DataMember]
    public double? Transparency { get; set; }
    [DataMember]
    public double? DisabledTransparencyOverride { get; set; }
    [DataMember]
    public string RestrictedInputMode { get; set; }
    [DataMember]
    public ColorAppearanceDescription RestrictedInputHatchingColor { get; set; }
  }
}
