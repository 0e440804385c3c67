using System;
using Newtonsoft.Json;
using NUnit.Framework;

namespace RENNOTIX.Tools.Repository.Core.Tests
{
    /// <summary>
    /// Tests for properties whose value lives in ordinary code, reached through a setter and a
    /// getter lambda rather than stored by the property itself.
    /// </summary>
    [TestFixture]
    public class CodeBackedPropertyTests
    {
        /// <summary>
        /// Static backing field shared by the integer tests, so each test sets it first and does
        /// not depend on the order tests run in.
        /// </summary>
        private static int SomeInt32Number
        {
            get;
            set;
        }

        [Test]
        public static void ReadCodebackedNumericInteger()
        {
            SomeInt32Number = 23;

            // The property owns no value; it reads and writes SomeInt32Number through these two
            // lambdas, so later changes to the field show through.
            CodeBackedProperty<int> prop = new CodeBackedProperty<int>("Some Calm Number", (value) => SomeInt32Number = value,
                ()=> SomeInt32Number);
            Result<decimal> propNumber = prop.ValueAsNumber();

            Assert.That(propNumber.IsValid);
            // ValueAsNumber returns a decimal, so 23 is compared against the int widened to
            // decimal.
            Assert.That(Equals(propNumber.Payload, 23m));
        }

        [Test]
        public static void WriteCodebackedNumericInteger()
        {
            SomeInt32Number = 23;

            CodeBackedProperty<int> prop = new CodeBackedProperty<int>("Some Calm Number", (value) => SomeInt32Number = value,
                () => SomeInt32Number);

            var propertyChanged = false;
            prop.PropertyChanged += (source, args) => { propertyChanged = true; };

            // This read is taken before the write and is checked again at the end to show it kept
            // the old value of 23.
            var fetchPropertyAsDouble = prop.ValueAsNumber();
            Assert.That(fetchPropertyAsDouble.IsValid);
            Assert.That(fetchPropertyAsDouble.Payload, Is.EqualTo(23));

            // Write a success at this point, immediate read later is guaranteed to produce a value that equals what a client
            // perceives it has written regardless of whether there was a rounding error or not
            var writingResultIsSuccess = prop.Set((double)17.9).IsValid;
            // Writing a double into an int-backed property must report success even though 17.9
            // has no exact int form.
            Assert.That(writingResultIsSuccess);
            // A successful Set has to raise PropertyChanged on the property itself.
            Assert.That(propertyChanged);

            var fetchPropertyAfterWritingCorrectValue = prop.ValueAsNumber();
            Assert.That(fetchPropertyAfterWritingCorrectValue.IsValid);
            Assert.That(fetchPropertyAfterWritingCorrectValue.Payload, Is.EqualTo(17.9));

            // The int field can only hold a whole number, so this check accepts either truncation
            // to 17 or rounding to 18.
            Assert.That(SomeInt32Number, Is.EqualTo(17).Or.EqualTo(18));   // Is the execution engine brutally truncating the value?
            // The read taken before the write still holds 23 and must differ from whatever the
            // field now holds.
            Assert.That(fetchPropertyAsDouble.Payload, Is.Not.EqualTo(SomeInt32Number));   // Quick orientation check whether execution engines also rounds now
        }

        private static double SomeDoubleNumber
        {
            get;
            set;
        }

        [Test]
        public static void ReadCodebackedNumericDouble()
        {
            SomeDoubleNumber = 23;

            CodeBackedProperty<double> prop = new CodeBackedProperty<double>("Some Calm Number", (value) => SomeDoubleNumber = value,
                () => SomeDoubleNumber);
            Result<decimal> propNumber = prop.ValueAsNumber();

            Assert.That(propNumber.IsValid);
            Assert.That(Equals(propNumber.Payload, 23m));
        }
        [Test]
        public static void WriteCodebackedNumericDouble()
        {
            SomeDoubleNumber = 23;

            CodeBackedProperty<double> prop = new CodeBackedProperty<double>("Some Calm Number", (value) => SomeDoubleNumber = value,
                () => SomeDoubleNumber);
            // This read happens before Set; it is taken again after Set, so the assertion
            // checks the written value.
            Result<decimal> propNumber = prop.ValueAsNumber();

            VoidResult result = prop.Set((double)17.9);
            propNumber = prop.ValueAsNumber();

            Assert.That(prop.IsCodeBacked);
            Assert.That(prop.HasDefaultValue == false);

            Assert.That(result.IsValid);
            Assert.That(propNumber.IsValid);
            Assert.That(Equals(propNumber.Payload, 17.9m));
        }

        [Test]
        public static void JsonSerialization()
        {
            // Overload with a Guid, an editor hint and an empty string; the getter always returns
            // false and the setter ignores writes.
            CodeBackedProperty<bool> prop = new CodeBackedProperty<bool>(Guid.NewGuid(), "A Short Editor Hint", "", (value) => { }, () => false);
            string serializedProperties = prop.SerializeAsJSon();

            // The round trip must bring back a property that still reports itself code-backed and
            // not default, with matching identifiers and value.
            CodeBackedProperty<bool> deserializedProperty = JsonConvert.DeserializeObject<CodeBackedProperty<bool>>(serializedProperties);

            Assert.That(deserializedProperty.IsCodeBacked);
            Assert.That(deserializedProperty.HasDefaultValue == false);
            Assert.That(deserializedProperty.Payload, Is.EqualTo(prop.Payload));
            Assert.That(deserializedProperty.I18nIdentifiers(), Is.EqualTo(prop.I18nIdentifiers()));
            Assert.That(deserializedProperty.ValueAsBool().Payload, Is.EqualTo(prop.ValueAsBool().Payload));
        }
    }
}
