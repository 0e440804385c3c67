/*
 * A data-backed property that holds a single string. Set stores the result of newValue.Clone() and
 * raises ValueChanged only when the text differs. CloneTyped builds a new PropertyString from the
 * name with its metadata and the current value.
 */
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Repository.Core
{
    internal class PropertyString : PropertyBase<string>, IDataBackedProperty
    {
        public PropertyString(string name, string value)
            : base(name, value, PropertyType.DATA_BACKED)
        {
        }

        public override bool IsSetOfValues
        {
            get { return false; }
        }

        public override Result<string> ValueAsString()
        {
            return Result.Success(value);
        }

        public override VoidResult Set(string newValue)
        {
            G2Debug.AssertNotNull(newValue);

            string oldValue = value;
            
            value = (string) newValue.Clone();

            // String != compares contents, so setting the same text again raises no event.
            if (newValue != oldValue)
                RaiseValueChanged();

            return Result.VoidSuccess();
        }

        public object Clone()
        {
            return CloneTyped();
        }

        public IDataBackedProperty CloneTyped()
        {
            return new PropertyString(MetaData.NameWithMetaData, value);
        }
    }
}
