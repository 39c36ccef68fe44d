using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Marks an element whose value is a collection or task whose items or result may be null.
  /// </summary>
  [AttributeUsage(
    AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
  public sealed class ItemCanBeNullAttribute : Attribute
  {
  }
}
