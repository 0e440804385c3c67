/*
 * Writes a List of G2Utility.Vector2 as one JSON string: the TypeDescriptor converter registered
 * for Vector2 turns each vector into text, and the pieces are joined with semicolons. CanRead
 * returns false, so Json.NET uses this converter only for writing and does not call ReadJson.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using Newtonsoft.Json;

namespace RENNOTIX.Tools.Repository.Core.Converters
{
    public class ArrayVector2Converter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast yields null for any value that is not a List<Vector2>, and the assertion
            // reports it. CanConvert accepts exactly that type.
            var values = value as List<G2Utility.Vector2>;
            G2Debug.AssertNotNull(values);

            var typeConverter = TypeDescriptor.GetConverter(typeof (G2Utility.Vector2));
            var valuesAsStrings = new List<string>(values.ConvertAll(vector2 => typeConverter.ConvertToString(vector2)));

            writer.WriteValue(string.Join(";", valuesAsStrings));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<G2Utility.Vector2>);
        }
    }
}
