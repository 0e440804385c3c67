/*
 * Wraps a server version as text and ties it to a JSON converter, so the version can be read from
 * either a JSON string or a JSON number and is always written back as a string.
 */
namespace RENNOTIX.Editor.Services.Online.Implementation
{
    using Newtonsoft.Json;

    using System;
    using System.Globalization;

    /// <summary>
    /// The server version an environment runs, as the version config gives it (a string or a
    /// number, e.g. "1.4.0"); kept as its text.
    /// </summary>
    [JsonConverter(typeof(SERVER_VER.Converter))]
    public sealed class SERVER_VER
    {
        public SERVER_VER(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }

        private sealed class Converter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(SERVER_VER);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A null token gives a null object. Any other scalar becomes text through the
                // invariant culture, so a number token 1.4 becomes "1.4" whatever the machine's
                // locale.
                return reader.TokenType == JsonToken.Null ? null : new SERVER_VER(Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((SERVER_VER)value).Value);
            }
        }
    }
}
