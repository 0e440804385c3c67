/*
 * Checks name-based property lookup on the sample terminal and relation built by
 * TestScenarioFactory. It covers which of them exposes the end-station GUID property, whether that
 * value matches the relation's end-station attribute, and which data attributes the terminal
 * carries.
 */
using System.Linq;
using RENNOTIX.Tools.G2.Utilities;
using RENNOTIX.Tools.Repository.Core.UnitTesting;
using NUnit.Framework;

namespace RENNOTIX.Tools.Repository.Core.Tests
{
    [TestFixture]
    public static class PropertyFilteringTests
    {
        [Test]
        public static void Basics_NameResolution()
        {
            G2.Core.TerminalLink sampleTerminal = TestScenarioFactory.BinaryEditorScenarioTerminal();
            G2.Core.Relation sampleRelation = TestScenarioFactory.BinaryEditorScenarioRelation();

            // The same property name resolves on the relation but not on the terminal, so
            // HasProperty is checked on both objects.
            NUnit.Framework.Assert.That(sampleTerminal.HasProperty(PropertyNames.EndStationGuid), Is.False);
            NUnit.Framework.Assert.That(sampleRelation.HasProperty(PropertyNames.EndStationGuid), Is.True);
            // The GUID read through the property must equal the UniqueID of the object held in the
            // relation's endStation attribute.
            NUnit.Framework.Assert.That(sampleRelation.GetProperty(PropertyNames.EndStationGuid).ValueAsGuid().Payload, 
                Is.EqualTo(sampleRelation.GetAttribute(G2.Attributes.LinkLeafTerminal.endStation).UniqueID));
        }

        [Test]
        public static void Basics_DataProperties()
        {
            G2.Core.TerminalLink sampleTerminal = TestScenarioFactory.BinaryEditorScenarioTerminal();

            string[] allDataPropertyNames = sampleTerminal.Properties.DataAttributes.Select(p => p.Name).ToArray();

            // EquivalentTo ignores order, so the terminal must expose exactly these two data
            // attribute names, with no more and no fewer.
            NUnit.Framework.Assert.That(allDataPropertyNames, Is.EquivalentTo(new []{PropertyNames.NodalCapacity, PropertyNames.Direction}));
        }

    }
}
