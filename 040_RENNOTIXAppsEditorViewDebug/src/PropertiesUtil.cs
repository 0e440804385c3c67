/*
 * Turns objects and entities into name and value string pairs for a debugging view.
 * EnumerateCSharp reflects over an object's instance properties, and optionally its fields, and
 * hands each member to GetNameValue, which reads the value, marks up the name and formats the
 * value with ValueString. EnumerateEntity does the same for an entity's declared properties and
 * its extra data. PropertyDifferenceViewModel holds one such pair, or two side by side. Both
 * enumerations are lazy, so getters run only as the caller iterates.
 */
using RENNOTIX.Tools.G2Utility;
using System.Reflection;
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using System.Collections;
using RENNOTIX.Tools.Exchange;
using System.ComponentModel;

namespace RENNOTIX.Apps.Editor.View.Debug
{
    public static class PropertiesUtil
    {
        /// <summary>
        /// Enumerates all the properties of an object, in similar syntax to C# code, for deep-debugging.
        /// </summary>
        /// <param name="o">The object to enumerate</param>
        /// <returns>The enumeration</returns>
        public static IEnumerable<Tuple<string, string>> EnumerateCSharp(object o, bool includeNonPublic = false, bool includeFields = false, bool sortEnumerables = false)
        {
            // Only instance members are listed, so static properties and fields never appear.
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance;

            if (includeNonPublic)
                bindingFlags |= BindingFlags.NonPublic;

            // Properties are yielded before fields, and fields appear only when includeFields is
            // set.
            foreach (PropertyInfo propInfo in o.GetType().GetProperties(bindingFlags))
            {
                // An indexed property cannot be read without arguments, so it comes back with a
                // value such as "!TargetParameterCountException : ..." rather than stopping the
                // enumeration.
                Tuple<string, string> tuple = GetNameValue(o, propInfo, sortEnumerables);
                if (null != tuple)
                    yield return tuple;
            }

            if (includeFields)
            {
                foreach (FieldInfo fieldInfo in o.GetType().GetFields(bindingFlags))
                {
                    Tuple<string, string> tuple = GetNameValue(o, fieldInfo, sortEnumerables);
                    if (null != tuple)
                        yield return tuple;
                }
            }
        }

        /// <summary>
        /// Obtains a nicely formatted name and value from a property or field
        /// </summary>
        /// <param name="o">The object instance</param>
        /// <param name="fieldOrProperty">The field or property</param>
        /// <returns>The nicely formatted name and value</returns>
        private static Tuple<string, string> GetNameValue(object o, MemberInfo fieldOrProperty, bool sortEnumerables)
        {
            // These placeholders are what the pair shows if reading the member fails before name
            // or value is replaced.
            string value = "<cannot evaluate>";
            string name = "<unknown>";

            try
            {
                object resObj = null;

                FieldInfo fieldInfo = fieldOrProperty as FieldInfo;
                PropertyInfo propInfo = fieldOrProperty as PropertyInfo;

                bool isInternal = false;

                // Names are marked up step by step: fields get angle brackets, inherited
                // properties get the declaring type's name in front, and non-public members get "-
                // " in front. For example, a private field _count becomes "- <_count>", and a
                // public property Id declared on a base class Base becomes "Base.Id".
                name = fieldOrProperty.Name;

                if (null != fieldInfo)
                {
                    resObj = fieldInfo.GetValue(o);
                    isInternal = !fieldInfo.IsPublic;
                    name = $"<{name}>";
                }
                else if (null != propInfo)
                {
                    resObj = propInfo.GetValue(o);

                    MethodInfo methodInfo = propInfo.GetGetMethod(true);

                    if (null == methodInfo)
                        return null;

                    // A property declared on a base type has a getter whose DeclaringType differs
                    // from the runtime type, which triggers the prefix.
                    if (methodInfo.DeclaringType != o.GetType())
                        name = methodInfo.DeclaringType.Name + "." + name;

                    isInternal = !methodInfo.IsPublic;
                }

                if (isInternal)
                    name = $"- {name}";

                value = ValueString(resObj, sortEnumerables);
            }
            catch (Exception ex)
            {
                // An exception thrown inside a getter reaches here wrapped by reflection as a
                // TargetInvocationException, so that type name is what gets shown.
                value = string.Format("!{0} : {1}", ex.GetType().Name, ex.Message);
            }

            return new Tuple<string, string>(name, value);
        }
        /// <summary>
        /// Enumerates all the properties of an entity in similar syntax to C# code, for deep-debugging.
        /// </summary>
        /// <param name="e">The entity to enumerate</param>
        /// <returns>The enumeration</returns>
        public static IEnumerable<Tuple<string, string>> EnumerateEntity(Entity e, bool sortEnumerables)
        {
            // Declared properties get an "@" prefix and extra data gets a "#" prefix. Extra data
            // values are shown with plain ToString, not ValueString.
            foreach (RENNOTIX.Tools.TypeSystem.PropertyInfo pi in e.PropertyInfos)
            {
                object value = e.GetPropertyValue(pi.Name);
                string valueString = ValueString(value, sortEnumerables);

                yield return new Tuple<string, string>("@" + pi.Name, valueString);
            }
            foreach (KeyValuePair<string, object> extraData in e.EntityData.ExtraData)
            {
                yield return new Tuple<string, string>("#" + extraData.Key, extraData.Value.ToString());
            }
        }

        /// <summary>
        /// Formats a value as "text (TypeName)", or puts the type header first for sequences. A
        /// null value leaves typeString null, and string.Format prints that as nothing, giving
        /// "&lt;null&gt; ()".
        /// </summary>
        private static string ValueString(object value, bool sortEnumerables)
        {
            string valueString = "";
            string typeString = null;
            bool customValueColor = false;


            if (value == null)
            {
                valueString = "<null>";
            }
            else if (value is SerializedValue)
            {
                SerializedValue sv = value as SerializedValue;

                // A serialized value is shown as "<content>" with its stored type name instead of
                // the wrapper's type.
                valueString = $"<{sv.Content}>";
                typeString = sv.TypeName;
            }
            else if (value is IEnumerable && !(value is string))
            {
                // Strings are left out here so they are formatted as scalars and not as lists of
                // characters. For a List<int> holding 1 and 2, the result is "{ 2 :
                // System.Collections.Generic.List`1[System.Int32] }" followed by "\n1\n2".
                customValueColor = true;

                IEnumerable enumerable = (IEnumerable)value;
                List<string> subStrings = new List<string>();

                // The whole sequence is read eagerly and each element is turned into text with
                // ToString.
                foreach (object o in enumerable)
                    subStrings.Add(o.ToString());

                if (sortEnumerables)
                    subStrings.Sort();

                typeString = $"{{ {subStrings.Count} : {enumerable.GetType()} }}";

                if (!EnumerableUtil.IsEmpty((IEnumerable)subStrings))
                    valueString += "\n" + string.Join("\n", subStrings);
            }
            else
            {
                // A type converter's invariant string is preferred when one is found, so the text
                // does not depend on the current culture. Otherwise ToString is used.
                TypeConverter converter = TypeConverters.GetTypeConverter(value);

                if (converter != null)
                    valueString = converter.ConvertToInvariantString(value);
                else
                    valueString = value.ToString();

                typeString = value.GetType().Name;
            }

            // Empty text is replaced by a marker. An empty string gives "<empty> (String)", and an
            // empty list gives "<empty> ({ 0 : ... })".
            if (EnumerableUtil.IsNullOrEmpty((IEnumerable)valueString))
                valueString = $"<empty> ({typeString})";
            else
                valueString = string.Format(customValueColor ? "{1}{0}" : "{0} ({1})", valueString, typeString);

            return valueString;
        }
    }
    /// <summary>
    /// Holds a debug name and value, optionally paired with a second name and value for comparison.
    /// The properties can only be set by the constructors.
    /// </summary>
    public class PropertyDifferenceViewModel
    {
        public PropertyDifferenceViewModel(string name, string value)
        {
            Name = name;
            Value = value;
            // With the single-pair constructor the second name and value stay null.
            OtherName = null;
            OtherValue = null;
        }
        public PropertyDifferenceViewModel(string name, string value, string otherName, string otherValue)
        {
            Name = name;
            Value = value;
            OtherName = otherName;
            OtherValue = otherValue;
        }
        /// <summary>
        /// Entity Member Name, relevant Extra Data, or Property
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Entity Member Value, relevant Extra Data value, or Property value
        /// </summary>
        public string Value { get; private set; }
        /// <summary>
        /// Second Entity Member Name, relevant Extra Data, or Property
        /// </summary>
        public string OtherName { get; private set; }
        /// <summary>
        /// Second Entity Member Value, relevant Extra Data value, or Property value
        /// </summary>
        public string OtherValue { get; private set; }
    }
}
