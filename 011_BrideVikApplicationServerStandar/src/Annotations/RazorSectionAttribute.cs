using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Indicates that the marked method or parameter is a Razor section.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class RazorSectionAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates how method, constructor invocation, or property access chain store a collection item inside.
  /// </summary>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.ReturnValue |
    AttributeTargets.Property)]
  public sealed class CollectionAccessAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CollectionAccessAttribute" /> class.
    /// </summary>
    /// <param name="collectionAccessType">Specifies collection access type</param>
    public CollectionAccessAttribute(CollectionAccessType collectionAccessType)
    {
      // The value is stored exactly as passed and never checked. The attribute has no runtime
      // behaviour, so the value matters only to tools that read it through reflection.
      this.CollectionAccessType = collectionAccessType;
    }

    /// <summary>
    /// Gets <see cref="CollectionAccessType" />
    /// </summary>
    public CollectionAccessType CollectionAccessType { get; }
  }
}
