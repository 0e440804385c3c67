/*
 * Immutable pair of a field key and a value. The first constructor builds the key from an accessor
 * name and a field name, and the name properties read through the key.
 */
namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public sealed class FieldInfo
    {
        public FieldInfo(string accessorName, FieldName fieldName, object value)
            : this(new FieldKey(accessorName, fieldName), value)
        {
        }

        public FieldInfo(FieldKey key, object value)
        {
            this.key = key;
            this.value = value;
        }

        public string AccessorName
        {
            get
            {
                return key.AccessorName;
            }
        }

        public FieldName FieldName
        {
            get
            {
                return key.FieldName;
            }
        }

        public FieldKey Key
        {
            get
            {
                return key;
            }
        }

        public object Value
        {
            get
            {
                return value;
            }
        }

        #region private

        /// <summary>
        /// Both fields are set only in the constructor, so an instance never changes after
        /// creation, though the value object itself may be mutable.
        /// </summary>
        private readonly FieldKey key;
        private readonly object value;

        #endregion
    }
}
