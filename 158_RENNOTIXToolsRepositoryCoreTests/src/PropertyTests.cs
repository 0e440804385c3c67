/*
 * Exercises DataBackedProperty through IDataBackedProperty for a scalar number and for sets of
 * numbers and strings. Each test subscribes a PropertyChanged handler that sets a local flag. It
 * then alternates reads, Set and Add calls with checks on the returned Result or VoidResult and on
 * the flag. The local finish action clears the flag after each expected notification, so the next
 * check sees only events from the call that follows. Together the checks fix which inputs each
 * kind accepts, how strings convert, how duplicates collapse and when change events fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

using Newtonsoft.Json.Serialization;

using NUnit.Framework;


namespace RENNOTIX.Tools.Repository.Core.Tests
{
    [TestFixture]
    internal class PropertyTests
    {


        [Test]
        public static void ValueProperty()
        {
            bool hasPropertyChangedBeenTriggered = false;
            // Clearing the flag here keeps an earlier notification from satisfying a later
            // assertion.
            Action finish = () =>
            {
                hasPropertyChangedBeenTriggered = false;
            };
            // Built from the int 42, so the property holds a single number.
            IDataBackedProperty property = DataBackedProperty.Create("Property", 42);
            property.PropertyChanged += (sender, args) =>
                hasPropertyChangedBeenTriggered = true;

            // Typed reads succeed only for the kind the property was created with, so the string
            // and set reads fail on a number.
            Assert.That(property.ValueAsString().HasFailed);
            Assert.That(property.ValueAsSetOfNumber().HasFailed);
            Result<decimal> asNumber = property.ValueAsNumber();
            Assert.That(asNumber.HasSucceeded);

            // A non-numeric string and a sequence are both rejected, and a rejected Set raises no
            // event.
            VoidResult failedSetString = property.Set("Koarl");
            Assert.That(failedSetString.HasFailed);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            VoidResult failedSetNumbers = property.Set(new int[] { 42 });
            Assert.That(failedSetNumbers.HasFailed);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            // 42f equals the stored 42, so the Set succeeds without raising PropertyChanged.
            VoidResult successfulSetByNumber = property.Set(42f);
            Assert.That(successfulSetByNumber.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            Result<decimal> numberAfterSetByNumber = property.ValueAsNumber();
            Assert.That(numberAfterSetByNumber.HasSucceeded);

            Result<decimal> numberAfterSetByNumberRead = property.ValueAsNumber();
            // NUnit compares numbers by value across types, so the decimal payload 42 matches 42f.
            Assert.That(numberAfterSetByNumberRead.Payload, Is.EqualTo(42f));

            // The string "42.0" is parsed as a number; it equals the current 42, so again no event
            // fires.
            VoidResult successfulSetByString = property.Set("42.0");
            Assert.That(successfulSetByString.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            Result<decimal> numberAfterSetByString = property.ValueAsNumber();
            Assert.That(numberAfterSetByString.HasSucceeded);
            Assert.That(property.ValueAsNumber().Payload, Is.EqualTo(42f));

            // 13 differs from 42, so this is the first Set that raises the event.
            Assert.That(property.Set(13f).HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();
        }


        [Test]
        public static void SequenceProperty()
        {
            bool hasPropertyChangedBeenTriggered = false;
            Action finish = () =>
            {
                hasPropertyChangedBeenTriggered = false;
            };
            // Built from an int array, so the property holds a set of numbers.
            IDataBackedProperty property = DataBackedProperty.Create("Property", new int[] { 42 });
            property.PropertyChanged += (sender, args) =>
                hasPropertyChangedBeenTriggered = true;

            Result<decimal> wrongAsNumber = property.ValueAsNumber();
            Assert.That(wrongAsNumber.HasFailed);
            Result<string> wrongAsString = property.ValueAsString();
            Assert.That(wrongAsString.HasFailed);
            Result<IEnumerable<decimal>> rightAsSetOfNumbers = property.ValueAsSetOfNumber();
            Assert.That(rightAsSetOfNumbers.HasSucceeded);

            // Scalar input is refused on a set property, whether it is given as an int or a float.
            VoidResult attemptToSetAsNumber = property.Set(42);
            Assert.That(attemptToSetAsNumber.HasFailed);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            VoidResult attemptToSetAsNumberWithDecimals = property.Set(42f);
            Assert.That(attemptToSetAsNumberWithDecimals.HasFailed);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            // The element type may differ from the one used at creation: a List of float replaces
            // the int content.
            VoidResult successfulSet = property.Set(new List<float> { 1337 });
            Assert.That(successfulSet.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            Result<IEnumerable<decimal>> hasBeenSetToNewValue = property.ValueAsSetOfNumber();
            Assert.That(hasBeenSetToNewValue.HasSucceeded);
            Result<IEnumerable<decimal>> hasBeenSetToNewValueAgain = property.ValueAsSetOfNumber();
            Assert.That(hasBeenSetToNewValueAgain.Payload, Is.EqualTo(new int[] { 1337 }));

            // String elements in Add must parse as numbers: "Koarl" fails with no event, while
            // "33" is appended after 1337.
            VoidResult addStringTo32BitIntegerProperty = property.Add(new string[] { "Koarl" });
            Assert.That(addStringTo32BitIntegerProperty.HasFailed);
            Assert.That(hasPropertyChangedBeenTriggered, Is.False);

            VoidResult addStringTo32BitIntegerPropertyPt2 = property.Add(new string[] { "33" });
            Assert.That(addStringTo32BitIntegerPropertyPt2.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            Result<IEnumerable<decimal>> numbersEnhanced = property.ValueAsSetOfNumber();
            Assert.That(numbersEnhanced.Payload, Is.EqualTo(new int[] { 1337, 33 }));

            VoidResult noNewValues = property.Add(new int[] { 42 });
            Assert.That(noNewValues.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            Result<IEnumerable<decimal>> numbersEnhancedPt2 = property.ValueAsSetOfNumber();
            Assert.That(numbersEnhancedPt2.Payload, Is.EqualTo(new int[] { 1337, 33, 42 }));

            // Adding 42 again leaves the content at {1337, 33, 42}, yet the test still expects the
            // event flag to be set.
            VoidResult noNewValuesPt2 = property.Add(new int[] { 42 });
            Assert.That(noNewValuesPt2.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            Result<IEnumerable<decimal>> noNewNumbers = property.ValueAsSetOfNumber();
            Assert.That(noNewNumbers.Payload, Is.EqualTo(new int[] { 1337, 33, 42 }));

            // Set replaces the whole content and collapses duplicates in first-seen order: {47,
            // 12, 47} becomes {47, 12}.
            VoidResult oldValuesSetNew = property.Set(new double[] { 47, 12, 47 });
            Assert.That(oldValuesSetNew.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            Result<IEnumerable<decimal>> newValues = property.ValueAsSetOfNumber();
            Assert.That(newValues.Payload, Is.EqualTo(new double[] { 47, 12 }));

            // The new instance gets its own handler; the flag is already false from the finish
            // call above.
            property = DataBackedProperty.Create("Property", new string[] { "Koarl", "Fraunz" });
            property.PropertyChanged += (sender, args) =>
                hasPropertyChangedBeenTriggered = true;

            VoidResult newValueToStringProperty = property.Add(EnumerableUtil.SingleValue("Beda"));
            Assert.That(newValueToStringProperty.HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            // Adding "kOaRL" next to "Koarl" succeeds and fires the event, but the check below
            // requires that no stored element equals "kOaRL" exactly.
            Assert.That(property.Add(EnumerableUtil.SingleValue("kOaRL")).HasSucceeded);
            Assert.That(hasPropertyChangedBeenTriggered);
            finish();

            Assert.That(property.ValueAsSetOfString().Payload, Has.None.Matches<string>(value => value == "kOaRL"));
        }

    }

}
