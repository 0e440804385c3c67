/*
 * Checks that a property built with DataBackedProperty.Create keeps its identifier and string
 * payload and reports no default value. It also checks that it survives a round trip through
 * SerializeAsJSon and JsonConvert.DeserializeObject with the same identifier, payload and default
 * flag.
 */
using Newtonsoft.Json;
using NUnit.Framework;

namespace RENNOTIX.Tools.Repository.Core.Tests
{
    [TestFixture]
    public class DataBackedPropertyTests
    {
        [Test]
        public static void BasicApi()
        {
            DataBackedProperty prop = DataBackedProperty.Create("The Identifier", "The Payload");

            Assert.That(prop.I18nIdentifiers(), Is.EqualTo("The Identifier"));
            Assert.That(prop.ValueAsString().Payload, Is.EqualTo("The Payload"));
            Assert.That(prop.HasDefaultValue == false);
        }

        [Test]
        public static void JsonSerialization()
        {
            DataBackedProperty prop = DataBackedProperty.Create("The Identifier", "The Payload");
            string serializedProperties = prop.SerializeAsJSon();

            // The JSON is read back into the concrete DataBackedProperty type, so the text from
            // SerializeAsJSon must carry everything the three assertions below read again.
            DataBackedProperty deserializedProperty = JsonConvert.DeserializeObject<DataBackedProperty>(serializedProperties);

            Assert.That(deserializedProperty.I18nIdentifiers(), Is.EqualTo("The Identifier"));
            Assert.That(deserializedProperty.ValueAsString().Payload, Is.EqualTo("The Payload"));
            Assert.That(deserializedProperty.HasDefaultValue == false);
        }
    }
}
