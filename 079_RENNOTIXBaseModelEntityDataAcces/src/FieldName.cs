/*
 * Names a field by a required internal name plus an optional display name that is used only when
 * it is shown. Equality, the == operators and the hash all depend on Name alone, so one name with
 * different display names counts as the same field.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public sealed class FieldName
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        public FieldName(string name)
        {
            G2Debug.Assert(!string.IsNullOrEmpty(name));
            this.Name = name;
            // With no display name given, ToString falls back to Name alone.
            this.DisplayName = "";
        }

        public FieldName(string name, string displayName)
        {
            G2Debug.Assert(!string.IsNullOrEmpty(name));
            G2Debug.Assert(!string.IsNullOrEmpty(displayName));
            this.Name = name;
            this.DisplayName = displayName;
        }

        public bool Equals(FieldName other)
        {
            return other != null && this.Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FieldName);
        }

        /// <summary>
        /// Uses Name only, to match Equals, so instances that differ only in DisplayName land in
        /// the same dictionary slot.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public static bool operator ==(FieldName a, FieldName b)
        {
            return ObjectUtil.SafeEquals(a, b);
        }

        public static bool operator !=(FieldName a, FieldName b)
        {
            return !ObjectUtil.SafeEquals(a, b);
        }

        public override string ToString()
        {
            // Example: Name "Amount" with DisplayName "Sum" gives "Sum (Amount)". A display name
            // equal to Name is not repeated.
            if (!string.IsNullOrEmpty(DisplayName) && DisplayName != Name)
                return string.Format("{0} ({1})", DisplayName, Name);
            return Name;
        }
    }
}
