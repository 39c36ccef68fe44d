/*
 * Identifies an element by name together with an appearance type, as a value key whose hash code
 * combines both parts.
 */
using System;
using System.Diagnostics;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App
{
    [DebuggerDisplay("{this.ToString()}")]
    public struct ElementItemAppearanceId
    {
        public string ElementName { get; }
        public ItemAppearanceType ItemAppearanceType { get; }

        public ElementItemAppearanceId(
            string elementName, ItemAppearanceType itemAppearanceType)
        {
            // A null name is rejected here, but a default instance still has a null name, which
            // the hash code treats as 0.
            ElementName = elementName ?? throw new ArgumentNullException(nameof(elementName));
            ItemAppearanceType = itemAppearanceType;
        }

        #region Equals and HashCode and ToString and Operators

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            var result = (ElementName != null ? ElementName.GetHashCode() : 0);
            // Mixes the name hash with the enum value; for example, a name hash of 1 and a type
            // value of 2 give 397 ^ 2 = 399.
            result = (result * 397) ^ (int)ItemAppearanceType;

            return result;
        }

        public override string ToString()
        {
            return $"ElementItemAppearanceId: {ElementName} - {ItemAppearanceType.ToString()}";
        }

        #endregion
    }
}
