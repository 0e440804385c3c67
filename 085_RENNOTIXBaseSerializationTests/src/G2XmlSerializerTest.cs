/*
 * Checks that the default G2XmlSerializer round-trips values. Each test passes sample values to a
 * shared generic helper, which serializes a value to a string, reads that string back as the same
 * type and asserts that the result equals the original. One test covers primitive, vector, matrix,
 * string and resource-identifier types, and the other covers a dictionary and a list.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using NUnit.Framework;

namespace RENNOTIX.Base.Serialization.Tests
{
    [TestFixture]
    class G2XmlSerializerTest
    {
        [Category("G2XmlSerializerTest")]
        [Test]
        public void SimpleTypeTests()
        {
            var serializer = G2XmlSerializer.DefaultInstance;
            TestComparableType<byte>(4);
            TestComparableType<sbyte>(4);
            TestComparableType<short>(4);
            TestComparableType<float>(4.02F);
            TestComparableType<bool>(false);
            TestComparableType<Vector2>(new Vector2(3.0f, 4.0f));
            TestComparableType<Vector3>(new Vector3(3.0f, 4.0f, 5.0f));
            TestComparableType<Matrix43>(new Matrix43());
            TestComparableType<string>("string");
            TestComparableType<ResourceID>(new ResourceID("foo"));
            TestComparableType<RuntimeResourceID>(new RuntimeResourceID(234u, 987u));
            TestComparableType<SerializedValue>(new SerializedValue("typeNameXX", "contentXX"));
        }

        [Category("G2XmlSerializerTest")]
        [Test]
        public void GenericTypeTests()
        {
            var serializer = G2XmlSerializer.DefaultInstance;
            var dict = new Dictionary<short, string>();
            dict[2] = "two";
            dict[4] = "four";
            TestComparableType(dict);

            var list = new List<string>();
            list.Add("firstString");
            // The empty entry sits between two non-empty ones, so the round trip must keep both it
            // and the element order.
            list.Add("");
            list.Add("third");
            TestComparableType(list);
        }

        /// <summary>
        /// T is inferred from the argument and picks the deserialization target type.
        /// </summary>
        private static void TestComparableType<T>(T value)
        {
            var outputJson = G2XmlSerializer.DefaultInstance.SerializeToString(value);
            var output = G2XmlSerializer.DefaultInstance.DeserializeFromString<T>(outputJson);
            // A pass needs the deserialized value to compare equal to the input under NUnit's
            // equality rules.
            Assert.AreEqual(value, output);
        }

    }
}
