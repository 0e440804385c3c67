/*
 * Pairs an accessor name with a FieldName to form an immutable composite key, with value equality,
 * a matching hash and a readable label. FieldName compares only its Name, so keys that differ only
 * in display name count as equal.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public sealed class FieldKey
    {
        public FieldKey(string accessorName, FieldName fieldName)
        {
            this.accessorName = accessorName;
            this.fieldName = fieldName;
        }

        public string AccessorName { get { return accessorName; } }

        public FieldName FieldName { get { return fieldName; } }

        /// <summary>
        /// Compares the accessor names as strings and the field names through FieldName's ==
        /// operator, so display names play no part.
        /// </summary>
        public bool Equals(FieldKey other)
        {
            return
                other != null &&
                this.accessorName == other.accessorName &&
                this.fieldName == other.fieldName;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FieldKey);
        }

        /// <summary>
        /// Hashes both parts, so keys that are equal under Equals get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hasher = new Hasher();
            hasher.Append(accessorName);
            hasher.AppendObject(fieldName);
            return hasher.Value;
        }

        public static bool operator ==(FieldKey a, FieldKey b)
        {
            return ObjectUtil.SafeEquals(a, b);
        }

        public static bool operator !=(FieldKey a, FieldKey b)
        {
            return !ObjectUtil.SafeEquals(a, b);
        }

        /// <summary>
        /// Example: accessor "(Total)", Name "Amount" and DisplayName "Sum" give "Sum (Amount,
        /// Total)", while Name "Amount" with accessor "Acc" and no display name gives "Amount Acc".
        /// </summary>
        public override string ToString()
        {
            var name = fieldName.ToString();
            // If the field label already equals the accessor name, it is shown once instead of
            // twice.
            if (name == accessorName) return name;
            if (!string.IsNullOrEmpty(fieldName.DisplayName) && fieldName.DisplayName != fieldName.Name)
            {
                return string.Format("{0} ({1}, {2})",
                    fieldName.DisplayName, fieldName.Name, StripParentheses(accessorName));
            }
            return string.Format("{0} {1}", name, accessorName);
        }

        private static string StripParentheses(string accessorName)
        {
            if (!accessorName.StartsWith("(") || !accessorName.EndsWith(")"))
                return accessorName;
            return accessorName.Substring(1, accessorName.Length - 2);
        }

        private readonly string accessorName;
        private readonly FieldName fieldName;
    }
}
