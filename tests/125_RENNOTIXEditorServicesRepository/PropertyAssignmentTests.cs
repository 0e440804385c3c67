/*
 * Checks how PropertyAssignment gives ids to three properties of one entity under each
 * MultiplePropertyAssignMode.
 */
using System;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.RepositoryService
{
	[TestFixture]
	public class PropertyAssignmentTests
	{
		static readonly string[] Properties = { "ItemId", "LootId", "RewardId" };

		static PropertyAssignment Assign(MultiplePropertyAssignMode mode)
		{
			Entity crate = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZCrate.class].entitytype"), new EntityType("ZCrate"), "Crate");
			// Guid.NewGuid is the id source, so each id it is asked for is new.
			return new PropertyAssignment(crate, Properties, mode, Guid.NewGuid);
		}

		[Test]
		public void SameValueSharesOneIdAndIndividualValuesGivesEachPropertyItsOwn()
		{
			PropertyAssignment same = Assign(MultiplePropertyAssignMode.SAME_VALUE);
			// Both modes cover every listed property.
			CollectionAssert.AreEquivalent(Properties, same.PropertyAssignments.Keys);
			// SAME_VALUE: all three properties hold one id.
			Assert.AreEqual(1, same.PropertyAssignments.Values.Distinct().Count());

			PropertyAssignment individual = Assign(MultiplePropertyAssignMode.INDIVIDUAL_VALUES);
			CollectionAssert.AreEquivalent(Properties, individual.PropertyAssignments.Keys);
			// INDIVIDUAL_VALUES: three properties, three distinct ids.
			Assert.AreEqual(Properties.Length, individual.PropertyAssignments.Values.Distinct().Count());
		}
	}
}
