using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Indicates that the marked method asserts or ensures boolean condition of the parameter
  /// to be true/false/null.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class AssertionMethodAttribute : Attribute
  {
  }
}
