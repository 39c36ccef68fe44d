/*
 * Holds appearance definitions for the 1.28 upgrade as string-based data. An element has a name, a
 * model object type, a creation parameter and a list of items, and each item has a type name and
 * named properties with default values. The type names are parsed into enum values on first
 * request and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.App.Base.PresentationDataServices._Upgrade._VersionSpecific._Helpers_1_28;

namespace BrideVik.Shared.Upgrade_1_28
{
  public class AppearanceProperty128
  {
    public string Name { get; }

    public string DefaultValue { get; }

    /// <summary>
    /// Stays null until the first call to GetAppearancePropertyType fills it.
    /// </summary>
    private AppearancePropertyType_1_28? m_AppearancePropertyType;

    public AppearancePropertyType_1_28 GetAppearancePropertyType()
    {
      if (!m_AppearancePropertyType.HasValue)
      {
        // Enum.Parse is case-sensitive here and throws if Name matches no member, and a failed
        // parse leaves the cache empty, so the next call parses again.
        m_AppearancePropertyType = (AppearancePropertyType_1_28)Enum.Parse(typeof(AppearancePropertyType_1_28), Name);
      }

      return m_AppearancePropertyType.Value;
    }

    public AppearanceProperty128(string name, string value)
    {
      Name = name;
      DefaultValue = value;
    }
  }

  public class AppearanceItem128
  {
    public string ItemAppearanceType { get; }

    public List<AppearanceProperty128> Properties { get; }

    private ItemAppearanceType? m_ItemAppearanceType;

    public ItemAppearanceType GetItemAppearanceType()
    {
      if (!m_ItemAppearanceType.HasValue)
      {
        // Inside typeof the name means the enum type, while the second argument is the string
        // property of the same name.
        m_ItemAppearanceType = (ItemAppearanceType)Enum.Parse(typeof(ItemAppearanceType), ItemAppearanceType);
      }

      return m_ItemAppearanceType.Value;
    }

    public AppearanceItem128(string type, IEnumerable<AppearanceProperty128> properties)
    {
      ItemAppearanceType = type;
      // ToList copies the sequence into a new list, so a null argument throws here and later
      // changes to the caller's sequence are not seen.
      Properties = properties.ToList();
    }

    public bool HasProperty(string name)
    {
      // Names are compared exactly, case included, and an empty list gives false.
      return Properties.FirstOrDefault(a => a.Name == name) != null;
    }
  }

  public class AppearanceElement128
  {
    public string ElementName { get; }

    public string ModelObjectType { get; }

    public string CreationParameter { get; }

    public List<AppearanceItem128> Items { get; }

    public AppearanceElement128(string appearanceName, IEnumerable<AppearanceItem128> items, string modelObjectType, string creationParameter)
    {
      ElementName = appearanceName;
      Items = items.ToList();
      ModelObjectType = modelObjectType;
      CreationParameter = creationParameter;
    }
  }
}
