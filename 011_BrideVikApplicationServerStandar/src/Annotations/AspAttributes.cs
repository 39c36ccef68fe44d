using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Declares an allowed child control of the marked ASP.NET control.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AspChildControlTypeAttribute"/> class.
    /// </summary>
    public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
    {
      // Both values are stored as given. AllowMultiple on the class lets one control declare
      // several child types, one attribute per tag.
      TagName = tagName;
      ControlType = controlType;
    }

    /// <summary>Gets the tag name of the child control.</summary>
    [NotNull]
    public string TagName { get; }

    /// <summary>Gets the type of the child control.</summary>
    [NotNull]
    public Type ControlType { get; }
  }

  /// <summary>
  /// Indicates that the marked member refers to a data field.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
  public sealed class AspDataFieldAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked member refers to several data fields.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
  public sealed class AspDataFieldsAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked property refers to a method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspMethodPropertyAttribute : Attribute
  {
  }

  /// <summary>
  /// Declares an attribute that is required on the marked control.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AspRequiredAttributeAttribute"/> class.
    /// </summary>
    public AspRequiredAttributeAttribute([NotNull] string attribute)
    {
      // Each attribute names one required attribute. AllowMultiple lets several be stacked on the
      // same control.
      Attribute = attribute;
    }

    /// <summary>Gets the required attribute.</summary>
    [NotNull]
    public string Attribute { get; }
  }

  /// <summary>
  /// Indicates that the marked property refers to a type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : Attribute
  {
    /// <summary>Gets whether constructor references are created.</summary>
    public bool CreateConstructorReferences { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AspTypePropertyAttribute"/> class.
    /// </summary>
    public AspTypePropertyAttribute(bool createConstructorReferences)
    {
      // This flag can only be set here, because the property has no setter.
      CreateConstructorReferences = createConstructorReferences;
    }
  }
}
