/*
 * A data-backed property that holds one Vector2. ParseVector2 turns text into a Vector2 through
 * the TypeDescriptor converter registered for Vector2, and DataBackedProperty uses it for names
 * whose metadata marks a Vector2. Set stores a clone and raises ValueChanged when the value
 * differs. CloneTyped rebuilds the property from its name with metadata.
 */
using System;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Repository.Core
{
    internal class PropertyVector2 : PropertyBase<Vector2>, IDataBackedProperty
    {
        public PropertyVector2(string name, Vector2 value)
            : base(name, value, PropertyType.DATA_BACKED)
        {

        }

        public static Result<Vector2> ParseVector2(string value)
        {
            try
            {
                // Only FormatException is caught below; any other exception from the converter
                // propagates to the caller.
                var vector2 =
                    TypeDescriptor.GetConverter(typeof (Vector2)).ConvertFrom(value) as Vector2?;
                // The as-cast to Vector2? gives null when the converter returns something other
                // than a Vector2, and that case becomes a failed Result.
                if (vector2 == null)
                    return Result.Failure("Could not cast '{0}' to Vector2", value);
                // The Vector2 is returned directly and becomes the successful payload of the
                // Result<Vector2> return value.
                return vector2.Value;
            }
            catch (FormatException e)
            {
                return Result.Failure(e.Message);
            }
        }

        public override bool IsSetOfValues
        {
            get { return false; }
        }

        public override Result<Vector2> ValueAsVector2()
        {
            return Result.Success(value);
        }

        public override VoidResult Set(Vector2 newValue)
        {
            G2Debug.AssertNotNull(newValue);

            Vector2 oldValue = value;
            
            value = (Vector2) newValue.Clone();

            // Vector2 is a value type here, so this != is Vector2's own operator and not a
            // reference comparison.
            if (newValue != oldValue)
                RaiseValueChanged();

            return Result.VoidSuccess();
        }

        public override object Value
        {
            get
            {
                return value;
            }
        }

        public object Clone()
        {
            return CloneTyped();
        }

        public IDataBackedProperty CloneTyped()
        {
            return new PropertyVector2(MetaData.NameWithMetaData, value);
        }
    }
}
