#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
  /// <summary>
  /// Serializes diagnosis property values (with value factory) to written values (without value factory).
  /// </summary>
  public static class DiagnosisPropertySerializer
  {
    #region Public methods

    /// <summary>
    /// Gets the full type name of a type. This includes the assembly name (in contrast to Type.FullName which includes
    /// only the namespace name).
    /// </summary>
    /// <param name="type">The type to get the name for.</param>
    /// <returns>The full type name.</returns>
    public static string GetFullValueTypeName(Type type)
    {
      // Not using more open IReflect interface because caching in dictionary requires hash code.
      if (type == null)
      {
        return null;
      }

      // Both caches are plain dictionaries shared by all callers, so each lookup and insert
      // happens inside the lock.
      lock (m_TypeNameCache)
      {
        string typeName;
        if (!m_TypeNameCache.TryGetValue(type, out typeName))
        {
          // AssemblyQualifiedName carries the assembly name, so Type.GetType can resolve the name
          // later even for types outside this assembly.
          typeName = type.AssemblyQualifiedName;
          m_TypeNameCache.Add(type, typeName);
        }

        return typeName;
      }
    }

    /// <summary>
    /// Gets the value as string - using the invariant culture.
    /// </summary>
    /// <param name="value">The value to serialize. It must be a value type (plain types or enums) or a string.</param>
    /// <returns>Value as string.</returns>
    public static string GetValueAsInvariantString(object value)
    {
      // A null value yields an empty string, which GetParsedValue turns back into null.
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the parsed value from a string and type.
    /// </summary>
    /// <param name="valueAsString">The value as a string. It must contain a value as returned by
    /// <see cref="GetValueAsInvariantString"/>.</param>
    /// <param name="fullValueTypeName">The value type as returned from <see cref="GetFullValueTypeName"/></param>
    /// <returns>The value.</returns>
    public static object GetParsedValue(string valueAsString, string fullValueTypeName)
    {
      // Empty text means "no value", matching what GetValueAsInvariantString produces for null.
      if (string.IsNullOrEmpty(valueAsString) || string.IsNullOrEmpty(fullValueTypeName))
      {
        return null;
      }

      Type type = GetType(fullValueTypeName);
      if (type == null)
      {
        return null;
      }

      if (type.IsEnum)
      {
        // Convert.ChangeType cannot turn a string into an enum, so enum names (or numeric text) go
        // through Enum.Parse.
        return Enum.Parse(type, valueAsString);
      }

      if (type == typeof(string))
      {
        return valueAsString;
      }

      // The invariant culture must match the serializer so that, for example, "1.5" parses the
      // same on every locale.
      return Convert.ChangeType(valueAsString, type, CultureInfo.InvariantCulture);
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Gets type from type name.
    /// </summary>
    /// <param name="fullValueTypeName">The type name as returned from <see cref="GetFullValueTypeName"/>.</param>
    /// <returns>The value type.</returns>
    private static Type GetType(string fullValueTypeName)
    {
      if (string.IsNullOrEmpty(fullValueTypeName))
      {
        return null;
      }

      lock (m_TypeCache)
      {
        Type type;
        if (!m_TypeCache.TryGetValue(fullValueTypeName, out type))
        {
          // A name that does not resolve is cached as null too, so the lookup is not repeated.
          type = Type.GetType(fullValueTypeName);
          m_TypeCache.Add(fullValueTypeName, type);
        }

        return type;
      }
    }

    #endregion Private methods

    #region Private fields

    private static Dictionary<Type, string> m_TypeNameCache = new Dictionary<Type, string>();
    private static Dictionary<string, Type> m_TypeCache = new Dictionary<string, Type>();

    #endregion Private fields
  }
}
