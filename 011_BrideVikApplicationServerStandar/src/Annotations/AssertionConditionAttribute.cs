using System;

namespace BrideVik.ApplicationServer.Standard.Annotations
{
  /// <summary>
  /// Indicates the condition parameter of the assertion method. The method itself
  /// should be marked by <see cref="AssertionMethodAttribute" /> attribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AssertionConditionAttribute : Attribute
  {
    /// <summary>
    /// Initializes new instance of AssertionConditionAttribute
    /// </summary>
    public AssertionConditionAttribute(AssertionConditionType conditionType)
    {
      // Kept as passed. No check is made that the enum value is a defined member.
      ConditionType = conditionType;
    }

    /// <summary>
    /// Gets condition type
    /// </summary>
    public AssertionConditionType ConditionType { get; }
  }
}
