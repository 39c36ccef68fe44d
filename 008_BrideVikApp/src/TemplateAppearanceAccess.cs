/*
 * Indexes item appearance descriptions by the pair of element name and appearance type. A
 * template's appearance for one element can then be looked up directly or listed for that element.
 * The dictionary is filled once in the constructor and never changed, and lookups return null
 * instead of failing when nothing is defined.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App
{
    public class TemplateAppearanceAccess
    {
        private readonly Dictionary<ElementItemAppearanceId, ItemAppearanceDescription> m_Appearances;

        /// <summary>
        /// A null sequence gives an empty index. Two descriptions with the same key, as
        /// ElementItemAppearanceId compares them, make Add throw ArgumentException. A null
        /// description throws when its ElementName is read.
        /// </summary>
        public TemplateAppearanceAccess(IEnumerable<ItemAppearanceDescription> itemAppearanceDatas)
        {
            m_Appearances = new Dictionary<ElementItemAppearanceId, ItemAppearanceDescription>();
            if (itemAppearanceDatas != null)
            {
                foreach (ItemAppearanceDescription itemAppearanceDescription in itemAppearanceDatas)
                {
                    m_Appearances.Add(new ElementItemAppearanceId(itemAppearanceDescription.ElementName,
                                                                  itemAppearanceDescription.ItemAppearanceType),
                                      itemAppearanceDescription);
                }
            }
        }

        /// <returns>null if itemAppearanceId is not defined</returns>
        public ItemAppearanceDescription GetItemAppearanceDescriptionOrNull(string elementName, ItemAppearanceType itemAppearanceType)
        {
            if (elementName == null)
            {
                throw new ArgumentNullException(nameof(elementName));
            }

            return this[new ElementItemAppearanceId(elementName, itemAppearanceType)];
        }

        /// <summary>
        /// Being an iterator, this method runs its null check only when enumeration starts, not at
        /// the call. Names are matched with case-sensitive ordinal equality by scanning every
        /// entry.
        /// </summary>
        public IEnumerable<ItemAppearanceDescription> GetItemAppearanceDescriptions(string elementName)
        {
            if (elementName == null)
            {
                throw new ArgumentNullException(nameof(elementName));
            }

            foreach (KeyValuePair<ElementItemAppearanceId, ItemAppearanceDescription> keyValuePair in m_Appearances)
            {
                if (keyValuePair.Key.ElementName == elementName)
                {
                    yield return keyValuePair.Value;
                }
            }
        }

        /// <returns>null if itemAppearanceId is not defined</returns>
        public ItemAppearanceDescription this[ElementItemAppearanceId elementItemAppearanceId]
        {
            get
            {
                ItemAppearanceDescription itemAppearanceDescription;
                // A missing key leaves the out variable null, and that null is returned.
                m_Appearances.TryGetValue(elementItemAppearanceId, out itemAppearanceDescription);
                return itemAppearanceDescription;
            }
        }
    }
}
