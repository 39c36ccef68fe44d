/*
 * Identifies a diagnosis object by its type and name and serves as the dictionary key for both
 * roots and children. Equality compares the type and compares the name with ordinal string
 * equality, and the hash code combines the two so that equal ids hash alike.
 */
using System.Diagnostics;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    [DebuggerDisplay("{ToString()}")]
    public struct DiagnosisObjectId
    {
        /// <summary>
        /// Type None with a null name; it equals only ids that also have None and a null name.
        /// </summary>
        public static readonly DiagnosisObjectId EmptyId =
            new DiagnosisObjectId(DiagnosisObjectType.None, null);

        public DiagnosisObjectType ObjectType { get; }
        public string ObjectName { get; }

        public DiagnosisObjectId(DiagnosisObjectType entityType, string entityName)
        {
            ObjectType = entityType;
            ObjectName = entityName;
        }

        public override bool Equals(object obj)
        {
            if (obj is DiagnosisObjectId)
            {
                var objectId = (DiagnosisObjectId)obj;
                return Equals(objectId);
            }
            // Any other object falls to ValueType.Equals, which returns false for a different
            // type.
            return base.Equals(obj);
        }

        public bool Equals(DiagnosisObjectId other)
        {
            return ObjectType == other.ObjectType && ObjectName == other.ObjectName;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The type is multiplied by 397 before being XORed with the name's hash, a null
                // name contributes 0, and unchecked lets the product wrap instead of throwing on
                // overflow.
                return ((int)ObjectType*397) ^ (ObjectName != null ? ObjectName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return $"{nameof(DiagnosisObjectId)}: {ObjectName} ({ObjectType})";
        }
    }
}
