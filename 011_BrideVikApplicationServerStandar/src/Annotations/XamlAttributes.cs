using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Indicates that the marked class is an items control in XAML.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class XamlItemsControlAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked property holds the item binding of an items control.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class XamlItemBindingOfItemsControlAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked property holds the item style of an items control.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class XamlItemStyleOfItemsControlAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that bindings to the marked element are one-way by default.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class XamlOneWayBindingModeByDefaultAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that bindings to the marked element are two-way by default.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class XamlTwoWayBindingModeByDefaultAttribute : Attribute
  {
  }
}
