using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Trace;
using System;
using System.ComponentModel;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView
{
    /// <summary>
    /// Represents the data a single record to be displayed by a <see cref="RepositoryDetailView"/>.
    /// </summary>
    public class SingleRecordViewModel
    {
        /// <summary>
        /// Used for the <see cref="Id"/> binding.
        /// Only intended for Record specific Bindings. <see cref="Id"/> is only for text box type displays.
        /// </summary>
        public const string ID_PROPERTY_NAME = "Id";

        /// <summary>
        /// Used in place of a Property value when the Property does not exist.
        /// </summary>
        public const string PROPERTY_NOT_FOUND = "<Property not found on this Record>";

        /// <summary>
        /// Reads and writes go straight through to this record; no values are cached.
        /// </summary>
        internal readonly Record model;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="record">Data to be displayed</param>
        public SingleRecordViewModel(Record record)
        {
            G2Debug.AssertNotNull(record);

            this.model = record;
        }

        /// <summary>
        /// The GUID identifier associated with the Record.
        /// </summary>
        public Guid Id { get { return model.ID_; } }

        /// <summary>
        /// Gets the value of the named Property as an object.
        /// </summary>
        /// <param name="propertyName">Name of the Property to retrieve</param>
        /// <returns>Value of the Property.  If the Property cannot be found, <see cref="PROPERTY_NOT_FOUND"/> will be returned.</returns>
        public object this[string propertyName]
        {
            get
            {
                G2Debug.AssertHasValue(propertyName);

                var propResult = model.AccessProperty(propertyName);

                // Callers cannot tell a missing property from a string property whose value equals
                // the placeholder text.
                return propResult.IsValid ? propResult.Payload : PROPERTY_NOT_FOUND;
            }
            set
            {
                G2Debug.AssertHasValue(propertyName);

                // A null value is ignored, so a binding cannot clear a property through this
                // indexer.
                if (value == null) return;

                // The setter expects text input; a non-string value throws an invalid cast here
                // rather than being ignored.
                var valueString = (string)value;
                
                // A missing property is logged at error level and yields null, unlike the getter,
                // which returns a placeholder instead.
                var property = ResultUtil.RetrieveOrLog(model.AccessProperty(propertyName), TraceMessage.TraceLevel.Error, "RepositoryDetailView");

                if (property == null) return;

                
                var valueType = property.ValueType;
                
                if (valueType == typeof(string))
                {
                    property.Set(valueString);
                    return;
                }

                // Only string, decimal and Guid properties are written; any other value type
                // leaves the property unchanged without logging.
                if (valueType == typeof(decimal))
                {
                    decimal number;
                    // Unparsable input is dropped silently and keeps the old value, e.g. "12a" on
                    // a decimal property does nothing.
                    if (!decimal.TryParse(valueString, out number)) return;
                    property.Set(number);
                    return;
                }

                if (valueType == typeof(Guid))
                {
                    Guid guid;
                    if (!Guid.TryParse(valueString, out guid)) return;
                    property.Set(guid);
                }
            }
        }
    }
}
