using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Indicates that the value of the marked element could be used as an HTML attribute value.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class HtmlAttributeValueAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HtmlAttributeValueAttribute"/> class.
    /// </summary>
    /// <param name="name">Name of the HTML attribute.</param>
    public HtmlAttributeValueAttribute([NotNull] string name) => this.Name = name;

    /// <summary>Gets the Name of the HTML attribute.</summary>    
    [NotNull]
    public string Name { get; }
  }
}
