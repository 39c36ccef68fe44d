using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Indicates that the marked parameter, field, or property is a regular expression pattern.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class RegexPatternAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked parameter, field, or property holds code of the given injected language.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class LanguageInjectionAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageInjectionAttribute"/> class.
    /// </summary>
    public LanguageInjectionAttribute(InjectedLanguage injectedLanguage)
    {
      // Only the language is required here. Prefix and Suffix stay null unless they are set as
      // named arguments where the attribute is applied.
      this.InjectedLanguage = injectedLanguage;
    }

    /// <summary>
    /// Gets the injected language
    /// </summary>
    public InjectedLanguage InjectedLanguage { get; }

    /// <summary>
    /// Optional text placed before the injected code
    /// </summary>
    [CanBeNull]
    public string Prefix { get; set; }

    /// <summary>
    /// Optional text placed after the injected code
    /// </summary>
    [CanBeNull]
    public string Suffix { get; set; }
  }

  /// <summary>
  /// Indicates that the marked parameter, field, or property is contains a route template.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class RouteTemplateAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked class is a route parameter constraint. Constraint validation is modified by @ProposedType property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class RouteParameterConstraintAttribute : Attribute
  {
    /// <summary>
    /// Gets the constraint name
    /// </summary>
    [NotNull]
    public string ConstraintName { get; }
    /// <summary>
    /// Override expected property type based on constraint being used
    /// </summary>
    [CanBeNull]
    public Type ProposedType { get; set; }


    /// <summary>
    /// Use constraintName to check parameter type based on constraint definitions
    /// </summary>
    public RouteParameterConstraintAttribute([NotNull] string constraintName)
    {
      // Only the constraint name is fixed at construction. ProposedType is optional and stays null
      // unless it is set as a named argument.
      ConstraintName = constraintName;
    }
  }

  /// <summary>
  /// Indicates that the marked parameter, field, or property is a URI string.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
  public sealed class UriStringAttribute : Attribute
  {
    /// <summary>Specifies which method is accepted to access this URL string</summary>
    [CanBeNull]
    public string HttpVerb { get; }

    /// <summary>Initializes a new instance without a specific HTTP access method.</summary>
    public UriStringAttribute() { }

    /// <summary>Use this to specify accepted HTTP access methods (ie GET, POST etc)</summary>
    public UriStringAttribute(string httpVerb)
    {
      // The verb is kept as given and is not matched against any list of HTTP methods. The
      // parameterless constructor leaves HttpVerb null.
      HttpVerb = httpVerb;
    }
  }
}
