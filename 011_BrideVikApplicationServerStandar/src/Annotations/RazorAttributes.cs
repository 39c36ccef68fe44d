using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Declares a namespace imported into Razor views.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RazorImportNamespaceAttribute"/> class.
    /// </summary>
    public RazorImportNamespaceAttribute([NotNull] string name)
    {
      // AllowMultiple lets one assembly import several namespaces, one attribute each.
      Name = name;
    }

    /// <summary>Gets the namespace name.</summary>
    [NotNull]
    public string Name { get; }
  }

  /// <summary>
  /// Declares a field injected into Razor views.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RazorInjectionAttribute"/> class.
    /// </summary>
    public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
    {
      // Both values are plain strings, so the field type is named as text, not as a System.Type.
      // Several injections can be declared on one assembly.
      Type = type;
      FieldName = fieldName;
    }

    /// <summary>Gets the type of the injected field.</summary>
    [NotNull]
    public string Type { get; }

    /// <summary>Gets the name of the injected field.</summary>
    [NotNull]
    public string FieldName { get; }
  }

  /// <summary>
  /// Declares a Razor directive.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RazorDirectiveAttribute"/> class.
    /// </summary>
    public RazorDirectiveAttribute([NotNull] string directive)
    {
      // The directive is stored as given. Several directives can be declared on one assembly.
      Directive = directive;
    }

    /// <summary>Gets the directive.</summary>
    [NotNull]
    public string Directive { get; }
  }

  /// <summary>
  /// Declares the base type of Razor pages.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorPageBaseTypeAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RazorPageBaseTypeAttribute"/> class.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] string baseType)
    {
      // When no page name is given, PageName stays null.
      BaseType = baseType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RazorPageBaseTypeAttribute"/> class for a single page.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
    {
      // With a page name, the declared base type is tied to that single page.
      BaseType = baseType;
      PageName = pageName;
    }

    /// <summary>Gets the base type.</summary>
    [NotNull]
    public string BaseType { get; }

    /// <summary>Gets the page name.</summary>
    [CanBeNull]
    public string PageName { get; }
  }

  /// <summary>
  /// Marks a common Razor helper method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : Attribute
  {
  }

  /// <summary>
  /// Marks the Razor layout property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute
  {
  }

  /// <summary>
  /// Marks the Razor method writing literals.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : Attribute
  {
  }

  /// <summary>
  /// Marks the Razor write method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute
  {
  }

  /// <summary>
  /// Marks the parameter of the Razor write method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute
  {
  }
}
