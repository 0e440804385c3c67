/*
 * Builds data-backed property objects from a name and a value. A group of public Create overloads
 * maps each .NET type to a concrete property class. The internal Create(string, object) sends an
 * untyped value to those overloads. Strings and JArrays are examined further using metadata parsed
 * from the property name, which can select Vector2, Vector3, Vector2-array or int-array forms.
 * Otherwise a string that parses as a Guid becomes a Guid property, and an array is typed by its
 * first element. Numeric scalars all become PropertyNumber, with float and double explicitly cast
 * to decimal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json.Linq;

namespace RENNOTIX.Tools.Repository.Core
{
    public static class DataBackedProperty
    {
        /// <summary>
        /// Checks the runtime type of value in a fixed order: string, bool, Int64, double, then
        /// JArray. Only these exact boxed types match. A boxed int does not unbox to Int64?, so it
        /// falls through to the failure branch. Unmatched values, and JArrays whose element type is
        /// not handled, are reported through G2Debug.Fail, and the method returns null.
        /// </summary>
        internal static IDataBackedProperty Create(string name, object value)
        {
            G2Debug.AssertHasValue(name);

            // Strings get special treatment before anything else because their metadata may say
            // they encode a vector, a vector array or a Guid.
            var asString = value as string;
            if (asString != null)
                return CreatePropertyFromStringValue(name, asString);

            var asNullableBool = value as bool?;
            if (asNullableBool.HasValue)
                return Create(name, asNullableBool.Value);

            // Only a boxed long matches here; other boxed integer types such as int or short are
            // not handled by this method.
            var asNullableInt64 = value as Int64?;
            if (asNullableInt64.HasValue)
                return Create(name, asNullableInt64.Value);

            var asNullableDouble = value as double?;
            if (asNullableDouble.HasValue)
                return Create(name, asNullableDouble.Value);

            var asJArray = value as JArray;
            if (asJArray != null)
            {
                // CreatePropertyFromArrayValue returns null for token types it does not handle,
                // and control then falls through to the failure report below.
                IDataBackedProperty prop = CreatePropertyFromArrayValue(name, asJArray);
                if (prop != null)
                    return prop;
            }

            G2Debug.Fail("Cannot create property of type '{0}'. DataBackedProperties must have either of the following types: String, Guid, Decimal, ISet<String>, ISet<Guid>, ISet<Decimal>", value.GetType());
            return null;
        }


        #region OVERLOADS OF THE Create-METHOD TO CREATE DIFFERENT DATA-BACKED PROPERTIES

        public static IDataBackedProperty Create(string name, string value)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(value);

            return new PropertyString(name, value);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<string> value)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(value);

            return new PropertySetOfString(name, value);
        }

        public static IDataBackedProperty Create(string name, Guid value)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(value);

            return new PropertyGuid(name, value);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<Guid> value)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(value);

            return new PropertySetOfGuid(name, value);
        }

        /// <summary>
        /// Reached from CreatePropertyFromStringValue when the name's metadata marks a Vector2
        /// array and the string has been parsed.
        /// </summary>
        public static IDataBackedProperty Create(string name, IEnumerable<Vector2> value)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(value);

            return new PropertyArrayOfVector2(name, value);
        }

        public static IDataBackedProperty Create(string name, bool value)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(value);

            return new PropertyBool(name, value);
        }

        /// <summary>
        /// Reached from CreatePropertyFromStringValue after a string tagged as Vector2 has been
        /// parsed.
        /// </summary>
        public static IDataBackedProperty Create(string name, Vector2 value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyVector2(name, value);
        }

        public static IDataBackedProperty Create(string name, Vector3 value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyVector3(name, value);
        }

        public static IDataBackedProperty Create(string name, byte value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        public static IDataBackedProperty Create(string name, sbyte value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        public static IDataBackedProperty Create(string name, ushort value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        public static IDataBackedProperty Create(string name, short value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        public static IDataBackedProperty Create(string name, uint value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        public static IDataBackedProperty Create(string name, int value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        public static IDataBackedProperty Create(string name, ulong value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        /// <summary>
        /// Create(string, object) forwards boxed Int64 values here.
        /// </summary>
        public static IDataBackedProperty Create(string name, long value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        /// <summary>
        /// float and double have no implicit conversion to decimal, hence the explicit cast. The
        /// cast throws OverflowException for NaN, infinity and magnitudes beyond decimal's range,
        /// such as 1e30.
        /// </summary>
        public static IDataBackedProperty Create(string name, float value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, (decimal) value);
        }

        /// <summary>
        /// Create(string, object) uses this overload for boxed doubles; the decimal conversion
        /// follows the same rules as the float overload.
        /// </summary>
        public static IDataBackedProperty Create(string name, double value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, (decimal) value);
        }

        public static IDataBackedProperty Create(string name, decimal value)
        {
            G2Debug.AssertHasValue(name);

            return new PropertyNumber(name, value);
        }

        /// <summary>
        /// Number sets hand their elements to PropertySetOfNumber with their own element type;
        /// unlike the scalar float and double overloads, no decimal cast happens here.
        /// </summary>
        public static IDataBackedProperty Create(string name, IEnumerable<byte> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<sbyte> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<ushort> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<short> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<uint> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<int> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<ulong> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        /// <summary>
        /// CreatePropertyFromArrayValue uses this overload for arrays whose first token is an
        /// Integer.
        /// </summary>
        public static IDataBackedProperty Create(string name, IEnumerable<long> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        public static IDataBackedProperty Create(string name, IEnumerable<float> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        /// <summary>
        /// CreatePropertyFromArrayValue uses this overload for arrays whose first token is a Float.
        /// </summary>
        public static IDataBackedProperty Create(string name, IEnumerable<double> values)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(values);

            return new PropertySetOfNumber(name, values);
        }

        #endregion
        
        /// <summary>
        /// If the name's metadata says IntArray, the values are read as int into a
        /// PropertyArrayOfInt before any emptiness or uniformity check. Otherwise an empty array,
        /// or one with mixed token types, is reported through G2Debug.Fail. The first element's
        /// token type then picks the overload: Integer becomes Int64, Float becomes double, and
        /// Guid becomes Guid. A String array becomes Guid or string depending on its first entry.
        /// Any other token type, such as Boolean or Object, returns null.
        /// </summary>
        private static IDataBackedProperty CreatePropertyFromArrayValue(string name, JArray array)
        {
            // The metadata, including ExtendedType, is encoded in the property name itself and
            // extracted by PropertyMetaData.Parse.
            Result<PropertyMetaData> meta = PropertyMetaData.Parse(name);
            if (meta.HasFailed)
                G2Debug.Fail("Could not parse property meta data: {0}", name);

            if (meta.Payload.ExtendedType == ExtendedType.IntArray)
            {
                var integers = new List<int>(array.Values<int>());
                return new PropertyArrayOfInt(name, integers);
            }

            if (!array.HasValues)
                G2Debug.Fail("Cannot deduce the type of an empty array");
            // Every entry is compared with the first. So [1, 2.5] counts as mixed: 1 is an Integer
            // token and 2.5 is a Float token.
            if (array.Values().Any(v => v.Type != array[0].Type))
                G2Debug.Fail("All entries of an array must have the same type");

            switch (array[0].Type)
            {
                case JTokenType.Integer:
                    return Create(name, array.Values<Int64>());

                case JTokenType.Float:
                    return Create(name, array.Values<double>());

                case JTokenType.Guid:   // JSON.Net automatically converts Guids formatted as string to a value of type Guid.
                    return Create(name, array.Values<Guid>());

                case JTokenType.String:
                    Guid notUsed;       // If our string can be converted to a Guid, JSON.Net would have interpreted them as Guids (see previous case).
                    // Only the first string decides. When it parses as a Guid, every element goes
                    // through Guid.Parse, which throws FormatException for any later element that
                    // is not a Guid.
                    return Guid.TryParse(array[0].Value<string>(), out notUsed)
                               ? Create(name, array.Values<string>().Select(Guid.Parse))
                               : Create(name, array.Values<string>());
            }

            return null;
        }

        /// <summary>
        /// The name's metadata is checked first; a string tagged Vector2, Vector3 or Vector2Array
        /// is parsed into that type. Untagged text that Guid.TryParse accepts becomes a
        /// PropertyGuid, and any other text, such as "hello", becomes a PropertyString.
        /// </summary>
        private static IDataBackedProperty CreatePropertyFromStringValue(string name, string stringValue)
        {
            Result<PropertyMetaData> meta = PropertyMetaData.Parse(name);
            if (meta.HasFailed)
                G2Debug.Fail("Could not parse property meta data: {0}", name);

            PropertyMetaData metaInfo = meta.Payload;
 
            if (metaInfo.ExtendedType == ExtendedType.Vector2)
            {
                Result<Vector2> vector2 = PropertyVector2.ParseVector2(stringValue);
                if (vector2.HasFailed)
                    G2Debug.Fail("Could not parse property meta data");
                return Create(name, vector2.Payload);
            }

            if (metaInfo.ExtendedType == ExtendedType.Vector3)
            {
                Result<Vector3> vector3 = PropertyVector3.ParseVector3(stringValue);
                if (vector3.HasFailed)
                    G2Debug.Fail("Could not parse property meta data");
                return Create(name, vector3.Payload);
            }

            if (metaInfo.ExtendedType == ExtendedType.Vector2Array)
            {
                // The whole string is parsed as a sequence of vectors, and on failure the parser's
                // Information is passed to G2Debug.Fail.
                Result<IEnumerable<Vector2>> vector2Array = PropertyArrayOfVector2.Parse(stringValue);
                if (vector2Array.HasFailed)
                    G2Debug.Fail(vector2Array.Information.ToString());
                return Create(name, vector2Array.Payload);
            }

            // The Guid test runs only after the extended types, so a string tagged as a vector is
            // never tried as a Guid.
            return Guid.TryParse(stringValue, out Guid value) ? Create(name, value) : Create(name, stringValue);
        }

    }
}
