/*
 * Caches property lookups by type and name so the same reflection is not repeated. A path starting
 * with "Item[" is treated as indexer access: the number between the brackets becomes part of the
 * key and is returned alongside the indexer's PropertyInfo. Lookups that find no property are not
 * stored, so they run again on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BrideVik
{
    public sealed class PropertyInfoCache
    {
        private readonly Dictionary<PropertyInfoKey, PropertyInfo> m_PropertyCache;

        public PropertyInfoCache()
        {
            m_PropertyCache = new Dictionary<PropertyInfoKey, PropertyInfo>();
        }

        public void Clear()
        {
            m_PropertyCache.Clear();
        }

        /// <summary>
        /// The struct's value equality over Type, PropertyName and Index makes it the dictionary
        /// key. For "Item[3]" and "Item[4]" on one type, the entries differ only by Index.
        /// </summary>
        public struct PropertyInfoKey
        {
            public Type Type { get; set; }

            public string PropertyName { get; set; }

            public int? Index { get; set; }
        }

        public Tuple<PropertyInfo, int?> GetPropertyInfo(Type objectType, string propertyName)
        {
            if (objectType == null)
            {
                // Null type or empty name returns null rather than a tuple.
                return null;
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            PropertyInfoKey key;
            // For example, "Item[2]" gives the key (type, "Item", 2), while "Name" gives (type,
            // "Name", null).
            if (propertyName.StartsWith("Item["))
            {
                key = new PropertyInfoKey()
                {
                    Type = objectType,
                    PropertyName = "Item",
                    Index = GetIndex(propertyName)
                };
            }
            else
            {
                key = new PropertyInfoKey()
                {
                    Type = objectType,
                    PropertyName = propertyName
                };
            }

            PropertyInfo prop;
            m_PropertyCache.TryGetValue(key, out prop);
            // A key not yet cached falls through to AddPropertyInfo. The returned tuple can hold a
            // null PropertyInfo when nothing matches.
            if (prop == null)
            {
                prop = AddPropertyInfo(key);
            }

            return new Tuple<PropertyInfo, int?>(prop, key.Index);
        }

        private PropertyInfo AddPropertyInfo(PropertyInfoKey key)
        {
            PropertyInfo result;
            if (key.Index.HasValue)
            {
                result = GetIndexerProperty(key.Type);
            }

            else
            {
                result = key.Type.GetProperty(key.PropertyName);
            }

            if (result == null)
            {
                return null;
            }

            m_PropertyCache.Add(key, result);

            return result;
        }

        private static int GetIndex(string propertyName)
        {
            // The +1 moves past the bracket: for "Item[12]" the start is 5 and the end 7, giving
            // "12". A missing or empty bracket pair, or text that is not an int, returns -1, which
            // still marks an indexer lookup.
            int idxOpenBracket = propertyName.IndexOf('[') + 1;
            int idxClosingBracket = propertyName.IndexOf(']');
            int rv;
            if (idxOpenBracket > 0 && idxClosingBracket > idxOpenBracket &&
                 int.TryParse(
                     propertyName.Substring(
                         idxOpenBracket, idxClosingBracket - idxOpenBracket), out rv))
            {
                return rv;
            }

            return -1;
        }

        private static PropertyInfo GetIndexerProperty(Type type)
        {
            // The first public property with index parameters is taken, whatever its parameter
            // types.
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (property.GetIndexParameters().Length > 0)
                {
                    return property;
                }
            }

            return null;
        }
    }
}
