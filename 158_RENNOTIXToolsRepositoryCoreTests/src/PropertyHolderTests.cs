/*
 * Tests PropertyHolder through GenericPropertyHolder, which registers two code-backed properties
 * over its own Hint_ and Tags_ auto-properties. Each test builds fresh holders and subscribes to
 * PropertyChanged after the object initialiser has run. The handler stores the last raised
 * property name in a local string, and a lambda resets that string to a sentinel. The tests read
 * and write through AccessProperty, add and remove data-backed properties under both
 * PropertyAddMode values, and copy properties between holders with ApplyProperties. The only state
 * shared between tests is the HINT and TAGS constants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Repository.Core.UnitTesting;
using NUnit.Framework;

namespace RENNOTIX.Tools.Repository.Core.Tests
{
    [TestFixture]
    class PropertyHolderTests
    {
        private const string HINT = "Paris Entrance A";
        /// <summary>
        /// Every holder initialiser wraps TAGS in a new List&lt;string&gt;, so a test that changes
        /// a holder's tags never alters this shared array.
        /// </summary>
        private static readonly string[] TAGS = new []{"Paris", "Entrance", "Front"};

        // Convenience class for all tests
        public class GenericPropertyHolder : TestablePropertyHolder
        {
            /// <summary>
            /// Storage that the registered "Hint_" property reads and writes through its lambdas;
            /// assigning it directly in an object initialiser does not go through that property.
            /// </summary>
            public string Hint_ { get; set; }

            /// <summary>
            /// The registered setter lambda assigns whatever List&lt;string&gt; it receives to this
            /// property, replacing the list reference rather than editing the old list.
            /// </summary>
            public List<string> Tags_ { get; set; }

            /// <summary>
            /// Both values are set before registration, so neither getter starts out returning
            /// null; object initialisers in the tests run after this constructor and overwrite
            /// them.
            /// </summary>
            public GenericPropertyHolder()
            {
                Hint_ = "Hint";
                Tags_ = new List<string>();

                // The name strings given here are the keys that AccessProperty resolves, and the
                // lambdas capture this instance, so each holder's properties act on its own
                // members.
                this.RegisterCodeBackedProperties(new IProperty[]
                {
                    new CodeBackedProperty<string>("Hint_", s => Hint_ = s, () => Hint_),
                    new CodeBackedProperty<List<string>>("Tags_", s => Tags_ = s, () => Tags_)
                });
            }
        }

        /// <summary>
        /// Both calls go through the PropertyHolder type, and each must succeed and mirror the
        /// current member value.
        /// </summary>
        [Test]
        public static void EmptyPropertyHolderRead()
        {
            GenericPropertyHolder subject = new GenericPropertyHolder()
            {
                Hint_ = HINT
            };


            var propHint = ((PropertyHolder)subject).AccessProperty("Hint_");
            Assert.That(propHint.IsValid);
            Assert.That(propHint.Payload.ValueAsString().Payload, Is.EqualTo(subject.Hint_));

            var propTags = ((PropertyHolder)subject).AccessProperty("Tags_");
            Assert.That(propTags.IsValid);
            // ValueAsSetOfString must give back a sequence equal to Tags_; here Tags_ is still the
            // empty list from the constructor, so two empty sequences are compared.
            Assert.That(propTags.Payload.ValueAsSetOfString().Payload, Is.EqualTo(subject.Tags_));
        }

        [Test]
        public static void EmptyPropertyHolderWrite()
        {
            // The sentinel text means no PropertyChanged event has arrived since the last reset;
            // assertions compare against it to prove that a call stayed silent.
            string lastRaisedPropertyChange = "<No property change raised>";
            Action clearPropertyHistoryLog = () => { lastRaisedPropertyChange = "<No property change raised>"; };

            GenericPropertyHolder subject = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            // Subscribing only now means the initialiser's assignments to Hint_ and Tags_ cannot
            // show up in the log.
            subject.PropertyChanged +=
                (object sender, PropertyChangedEventArgs args) =>
                {
                    lastRaisedPropertyChange = args.PropertyName;
                };

            Result<IProperty> accessHintResult = ((PropertyHolder)subject).AccessProperty("Hint_");
            Assert.That(accessHintResult.HasSucceeded);
            IProperty propHint = accessHintResult.Payload;

            Assert.That(propHint.ValueAsString().Payload, Is.EqualTo(subject.Hint_));

            // The write must reach Hint_ through the setter lambda and raise the holder's
            // PropertyChanged under the name "Hint_".
            VoidResult writeHintResult = propHint.Set("Paris Exit F");
            Assert.That(writeHintResult.IsValid);
            Assert.That(subject.Hint_, Is.EqualTo("Paris Exit F"));
            Assert.That(lastRaisedPropertyChange, Is.EqualTo(nameof(GenericPropertyHolder.Hint_)));

            clearPropertyHistoryLog();





            Result<IProperty> accessTagsResult = ((PropertyHolder)subject).AccessProperty("Tags_");
            Assert.That(accessTagsResult.HasSucceeded);
            IProperty propTags = accessTagsResult.Payload;
            Assert.That(propTags.ValueAsSetOfString().Payload, Is.EqualTo(subject.Tags_));

            List<string> otherTags = new List<string>(TAGS)
            {
                "New Tag"
            };

            // otherTags is TAGS plus one extra entry, so it differs from the stored list and the
            // write must raise an event named "Tags_".
            writeHintResult = propTags.Set(otherTags);
            Assert.That(writeHintResult.HasSucceeded);
            Assert.That(subject.Tags_, Is.EqualTo(otherTags));

            Assert.That(lastRaisedPropertyChange, Is.EqualTo(nameof(GenericPropertyHolder.Tags_)));

            clearPropertyHistoryLog();





            // Writing to a list-of-string property with a list containing an identical list to what's already in storage
            // will not a raise a property change event.
            IEnumerable<string> readOutProperty = otherTags;
            // This is the same otherTags object, only typed as IEnumerable<string>. The write must
            // still succeed.
            writeHintResult = propTags.Set(readOutProperty);
            Assert.That(writeHintResult.HasSucceeded);
            Assert.That(lastRaisedPropertyChange, Is.EqualTo("<No property change raised>"));

            clearPropertyHistoryLog();

            // A string array with different contents must fail and leave the log at the sentinel,
            // whereas the List<string> write above succeeded.
            writeHintResult = propTags.Set(new []{"Another Tag", "Completely Different Tag" });
            Assert.That(writeHintResult.HasFailed);
            Assert.That(lastRaisedPropertyChange, Is.EqualTo("<No property change raised>"));
        }

        /// <summary>
        /// Walks the add modes in order: a new name under SkipExisting, a mix of new and existing
        /// names, an existing name alone, and the same name under ForceOverwriteExisting. Each step
        /// checks the result, the event log and the stored value.
        /// </summary>
        [Test]
        public static void AddProperty()
        {
            string lastRaisedPropertyChange = "<No property change raised>";
            Action clearPropertyHistoryLog = () => { lastRaisedPropertyChange = "<No property change raised>"; };

            GenericPropertyHolder subject = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            subject.PropertyChanged +=
                (object sender, PropertyChangedEventArgs args) =>
                {
                    lastRaisedPropertyChange = args.PropertyName;
                };


            var result = subject.AddProperties(new []
            {
                DataBackedProperty.Create("Size", 12)
            }, PropertyAddMode.SkipExisting);

            Assert.That(result.HasSucceeded);
            // Adding must raise PropertyChanged with an empty name, the INotifyPropertyChanged
            // convention for a change not tied to one property.
            Assert.That(lastRaisedPropertyChange, Is.EqualTo(""));

            clearPropertyHistoryLog();

            IProperty sizeProperty = subject.Properties.FirstOrDefault(p => p.Name == "Size");
            Assert.NotNull(sizeProperty);

            Result<decimal> number = sizeProperty.ValueAsNumber();

            Assert.That(number.HasSucceeded);
            // "Size" was created from the int 12 and must read back through ValueAsNumber as the
            // decimal 12.
            Assert.That(number.Payload, Is.EqualTo(12));


            VoidResult writeResult = sizeProperty.Set(17);
            Assert.That(writeResult.HasSucceeded);
            // Once the property has been added, a write to it must raise the holder's event under
            // that property's own name, "Size".
            Assert.That(lastRaisedPropertyChange, Is.EqualTo(sizeProperty.Name));

            clearPropertyHistoryLog();

            number = sizeProperty.ValueAsNumber();
            Assert.That(number.HasSucceeded);
            Assert.That(number.Payload, Is.EqualTo(17));











            IDataBackedProperty fineProperty = DataBackedProperty.Create("Weight", 42f);
            // This reuses the name "Size", which already exists, but holds a string where the
            // stored property holds a number.
            IDataBackedProperty faultyProperty = DataBackedProperty.Create("Size", "Some Size");

            // Mix of existing and non-existing properties with mode "SkipExisting" -> will fail but add the non-existing one to model
            result = subject.AddProperties(new[]
            {
                fineProperty,
                faultyProperty
            }, PropertyAddMode.SkipExisting);

            // The batch as a whole fails, yet "Weight" must still be present afterwards.
            Assert.That(result.HasFailed);
            Assert.That(subject.Properties.Any(p => p.Name == fineProperty.Name));

            // The "information" part of the void result contains the properties that were not added, so: the already existing ones
            Assert.That(result.Information.Any(p => p.Name == faultyProperty.Name));
            // Because "Weight" was added, the empty-name event must still be raised even though
            // the call failed.
            Assert.That(lastRaisedPropertyChange, Is.EqualTo(""));

            clearPropertyHistoryLog();




            // Pure faulty property setup
            result = subject.AddProperties(new[]
            {
                faultyProperty,
            }, PropertyAddMode.SkipExisting);
            Assert.That(result.HasFailed);
            // With only an existing name offered, nothing is added and the log must stay at the
            // sentinel.
            Assert.That(lastRaisedPropertyChange, Is.EqualTo("<No property change raised>"));




            // Pure faulty property setup but in "overwrite" mode
            result = subject.AddProperties(new[]
            {
                faultyProperty,
            }, PropertyAddMode.ForceOverwriteExisting);
            // Under ForceOverwriteExisting the same property must succeed, with null Information
            // because nothing was left out, and the empty-name event is raised again.
            Assert.That(result.HasSucceeded);
            Assert.Null(result.Information);
            Assert.That(subject.Properties.Any(p => p.Name == faultyProperty.Name));
            Assert.That(lastRaisedPropertyChange, Is.EqualTo(""));

            clearPropertyHistoryLog();


            
            // The lookup is repeated because the sizeProperty variable still holds the object
            // found before the overwrite; the current "Size" must read back as the string "Some
            // Size".
            sizeProperty = subject.Properties.FirstOrDefault(p => p.Name == "Size");
            Assert.NotNull(sizeProperty);

            var sizeValue = sizeProperty.ValueAsString();

            Assert.That(sizeValue.HasSucceeded);
            Assert.That(sizeValue.Payload, Is.EqualTo("Some Size"));

        }

        /// <summary>
        /// Adds "Size", then compares writes made through the object passed to AddProperties with
        /// writes made through the object returned by AccessProperty. It then removes one
        /// data-backed and one code-backed name together.
        /// </summary>
        [Test]
        public static void RemoveProperty()
        {
            string lastRaisedPropertyChange = "<No property change raised>";
            Action clearPropertyHistoryLog = () => { lastRaisedPropertyChange = "<No property change raised>"; };

            GenericPropertyHolder subject = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            subject.PropertyChanged +=
                (object sender, PropertyChangedEventArgs args) =>
                {
                    lastRaisedPropertyChange = args.PropertyName;
                };

            IDataBackedProperty property = DataBackedProperty.Create("Size", 12);
            var result = subject.AddProperties(new[]
            {
                property
            }, PropertyAddMode.SkipExisting);

            Assert.That(result.HasSucceeded);
            Assert.That(subject.Properties.Any(p => p.Name == property.Name));
            clearPropertyHistoryLog();


            property.Set(15);
            // A write through the object handed to AddProperties must leave the log at the
            // sentinel.
            Assert.That(lastRaisedPropertyChange, Is.EqualTo("<No property change raised>"));

            var accessResult = subject.AccessProperty(property.Name);
            IProperty propTags = accessResult.Payload;

            var writeHintResult = propTags.Set(15);

            Assert.That(writeHintResult.HasSucceeded);
            // The write through the property returned by AccessProperty must raise an event named
            // "Size", unlike the write through the local reference above.
            Assert.That(lastRaisedPropertyChange, Is.EqualTo(propTags.Name));

            clearPropertyHistoryLog();


            // The call must fail and list "Hint_" in Information, while "Size" is still removed
            // from Properties.
            var removeResult = subject.RemoveProperties(new []{"Size", "Hint_"});
            Assert.That(removeResult.HasFailed);
            Assert.That(removeResult.Information.Any(s => s == "Hint_"));
            Assert.That(subject.Properties.All(p => p.Name != "Size"));

            propTags.Set(18);
            // After removal, a write through the old reference must raise PropertyChanged with an
            // empty name rather than "Size".
            Assert.That(lastRaisedPropertyChange, Is.Empty);
        }

        /// <summary>
        /// Source holds A, B and C as strings; target holds B as a string, C as a number and F as a
        /// float. The assertions after source.ApplyProperties(target) read source's
        /// NonDefaultDataProperties.
        /// </summary>
        [Test]
        public static void ApplyProperties()
        {
            GenericPropertyHolder source = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            source.AddProperties(new[]
            {
                DataBackedProperty.Create("Property A", "Some value"),
                DataBackedProperty.Create("Property B", "Some other value"),
                DataBackedProperty.Create("Property C", "Yet another value")
            }, PropertyAddMode.SkipExisting);


            GenericPropertyHolder target = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            target.AddProperties(new[]
            {
                DataBackedProperty.Create("Property B", "A value that will never show up on target"),
                DataBackedProperty.Create("Property C", 42),
                DataBackedProperty.Create("Property F", 1337f),
            }, PropertyAddMode.SkipExisting);

            // Since there's property C in target with a type incompatible to source, this application is supposed to fail
            // entirely. However, properties A (of which target has no knowledge) and B (which is the same type) ought to be
            // transferred.
            source.ApplyProperties(target);



            // A, which only source had, must no longer appear among source's non-default data
            // properties.
            Assert.That(source.NonDefaultDataProperties.Any(p => p.Name == "Property A"), Is.False);

            var propB = source.NonDefaultDataProperties.FirstOrDefault(p => p.Name == "Property B");
            Assert.NotNull(propB);
            Assert.That(propB.ValueAsString().IsValid);
            // B has the same type on both sides, and source must keep its own string rather than
            // target's.
            Assert.That(propB.ValueAsString().Payload, Is.EqualTo("Some other value"));


            var propC = source.NonDefaultDataProperties.FirstOrDefault(p => p.Name == "Property C");
            Assert.NotNull(propC);
            Assert.That(propC.ValueAsString().IsInvalid);      // even if ValueAs* is supposed to be a type-agnostic conversion
            Assert.That(propC.ValueAsNumber().IsValid);
            // C must now hold target's number 42, which ValueAsNumber reads and ValueAsString
            // rejects.
            Assert.That(propC.ValueAsNumber().Payload, Is.EqualTo(42));


            var propF = source.NonDefaultDataProperties.FirstOrDefault(p => p.Name == "Property F");
            Assert.NotNull(propF);

            // Type mismatch doesn't really matter - target doesn't know F at all and therefore no injection mechanism was applied.
            // When source.ApplyProperties was called, target took the propety "as is". We'll accept any type conversion if a type
            // is known.
            Assert.That(propF.ValueAsNumber().Payload, Is.EqualTo(1337f));
        }

        /// <summary>
        /// Applies a template that has one extra data property to source. It then checks that
        /// source receives a separate property with the same value, and that later writes to the
        /// template's property leave source's copy unchanged.
        /// </summary>
        [Test]
        public static void ChangeTemplateTest()
        {
            GenericPropertyHolder source = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            GenericPropertyHolder template = new GenericPropertyHolder()
            {
                Hint_ = HINT,
                Tags_ = new List<string>(TAGS)
            };

            // We'll add a property that will cause the source to inject a property into the target which is what we'll test
            // for for filling-the-an-empty-resource cases. Specifically, target should not "receive" subsequent
            // changes to the property I'm going to inject into.
            IDataBackedProperty templateProperty = DataBackedProperty.Create("A Property",
                "A value that will initialize the target");
            template.AddProperties(new[]
            {
                templateProperty
            }, PropertyAddMode.SkipExisting);


            source.ApplyProperties(template);

            // Property injection should now have set off and delivered a property into the target with the same payload.
            // Note that this does not mean they're _the same_ - the twin concept in RENNOTIX.Tools is based on deep-copies.
            var queryPropResult = source.AccessProperty("A Property");
            Assert.That(queryPropResult.HasSucceeded);

            IProperty propageted = queryPropResult.Payload;
            // AreNotSame checks reference identity, so source must hold its own property object
            // rather than the template's instance.
            Assert.AreNotSame(propageted, templateProperty);
            Assert.That(propageted.ValueAsString().Payload, Is.EqualTo("A value that will initialize the target"));



            // This won't be transferred to the target since no applying source.ApplyProperties with template or source was not involved
            templateProperty.Set("A value that will never show propagate to the target");
            // After the template property is written, source's copy must still read the value it
            // received when ApplyProperties ran.
            Assert.That(propageted.ValueAsString().Payload, Is.EqualTo("A value that will initialize the target"));


        }
    }
}
