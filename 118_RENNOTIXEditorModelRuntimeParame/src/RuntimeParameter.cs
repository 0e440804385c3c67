using System;
using System.Globalization;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.Model.RuntimeParameters
{
    public enum RuntimeParameterType
    {
        ECLASS_FLOAT,
        ECLASS_INT,
        ECLASS_STRING,
        ECLASS_UNKNOWN
    }

    /// <summary>
    /// One engine tuning value; ShortName and Category are split from Name once, in the
    /// constructor.
    /// </summary>
    public class RuntimeParameter
    {
        /// <summary>
        /// Create Runtime Parameter (Constructor)
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="type">Parameter type</param>
        /// <param name="value">Parameter value</param>
        /// <param name="description">Parameter description</param>
        public RuntimeParameter(string name, RuntimeParameterType type, object value, string description)
        {
            Name = name;
            DataType = type;
            Description = description;
            Value = value;
            // InitialValue keeps the value the parameter was created with; later edits only change
            // Value, which is what DiffersFromInitial compares against.
            InitialValue = value;

            // With no underscore, IndexOf returns -1, so ShortName below becomes the whole name;
            // otherwise the category is the text before the first underscore, e.g.
            // "Render_FogDensity" gives "Render" and "FogDensity".
            var categoryIndex = Name.IndexOf('_');
            Category = (categoryIndex == -1) ? "Uncategorized" : Name.Substring(0, categoryIndex);
            ShortName = Name.Substring(Name.IndexOf('_') + 1);
        }

        public object Value { get; internal set; }
        public string Name { get; private set; }
        public object InitialValue { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Compares string forms, so a float 1 and an int 1 count as equal, and a null Value or
        /// InitialValue throws here.
        /// </summary>
        public bool DiffersFromInitial { get { return Value.ToString() != InitialValue.ToString(); } }
        public RuntimeParameterType DataType { get; private set; }
        public string ShortName { get; private set; }
        public string Category { get; private set; }

        /// <summary>
        /// Convert data type to a System.Type
        /// </summary>
        /// <returns></returns>
        public Type GetValueType()
        {
            switch (DataType)
            {
                case RuntimeParameterType.ECLASS_FLOAT:
                    return typeof(float);

                case RuntimeParameterType.ECLASS_INT:
                    return typeof(int);

                case RuntimeParameterType.ECLASS_STRING:
                    return typeof(string);

                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Compare against another runtime parameter object
        /// </summary>
        /// <param name="other">Another runtime parameter to compare against</param>
        /// <returns>true if equal, false if unequal</returns>
        internal bool HasSameValue(RuntimeParameter other)
        {
            // Parameters have differents types
            if (DataType != other.DataType)
                return false;

            // Parameters have the same values
            if (Value.ToString() == other.Value.ToString())
                return true;

            // Parameter have different values (numerical or string) and are of the same type
            return false;
        }

        /// <summary>
        /// Parse a Runtime Parameter as a string using the desired format below and convert it to a RuntimeParameter object
        /// </summary>
        ///     Separator should be: pipes (|)
        ///     Format should be: name|datatype|value|description
        /// <param name="s">Runtime parameter as a strong</param>
        /// <returns>the runtime parameter described by the string</returns>
        internal static RuntimeParameter Parse(string s)
        {
            G2Debug.Assert(!string.IsNullOrEmpty(s));

            // A description containing a pipe yields more than four tokens, and only the first
            // four are used.
            var tokens = s.Split(new[] { '|' });
            G2Debug.Assert(tokens.Length == 4);

            // Type cast
            var type = (RuntimeParameterType)Enum.Parse(typeof(RuntimeParameterType), tokens[1]);

            // defaulted object of subtype
            object value = null;

            // Assign default value to subtype
            switch (type)
            {
                // float.Parse uses the invariant culture to match the period decimals the engine
                // sends; int.Parse uses the current culture.
                case RuntimeParameterType.ECLASS_FLOAT:
                    value = float.Parse(tokens[2], CultureInfo.InvariantCulture);
                    break;

                case RuntimeParameterType.ECLASS_INT:
                    value = int.Parse(tokens[2]);
                    break;

                case RuntimeParameterType.ECLASS_STRING:
                    value = tokens[2];
                    break;

                // ECLASS_UNKNOWN gets a placeholder value so Value is never null for the ToString
                // comparisons.
                case RuntimeParameterType.ECLASS_UNKNOWN:
                    // can't do much here - can't have unknown type
                    value = "N/A";
                    break;
            }

            return new RuntimeParameter(tokens[0], type, value, tokens[3]);
        }
    }
}
