/*
 * Tests EntityID. The empty and default IDs map to INVALID_RUNTIME_ID, the scene entity maps to
 * SCENE_RUNTIME_ID, and a GUID-based ID maps to neither. Equality and hash codes ignore letter
 * case.
 */
using System;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;

namespace Tests.G2Utility
{
	[TestFixture]
	public class EntityIDTests
	{
		[Test]
		public void ToRuntimeID_KeepsTheReservedIDsForEmptyAndScene()
		{
			var guid = new EntityID(Guid.NewGuid().ToString());

			Assert.AreEqual(EntityID.INVALID_RUNTIME_ID, EntityID.Empty.ToRuntimeID());
			Assert.AreEqual(EntityID.INVALID_RUNTIME_ID, new EntityID().ToRuntimeID());
			Assert.AreEqual(EntityID.SCENE_RUNTIME_ID, EntityID.SCENE_ENTITY_ID.ToRuntimeID());
			Assert.AreNotEqual(EntityID.INVALID_RUNTIME_ID, guid.ToRuntimeID());
			Assert.AreNotEqual(EntityID.SCENE_RUNTIME_ID, guid.ToRuntimeID());
			// Upper-casing the GUID text must give the same runtime ID, so the mapping ignores
			// case just as equality does.
			Assert.AreEqual(guid.ToRuntimeID(), new EntityID(guid.ToString().ToUpperInvariant()).ToRuntimeID());
		}

		[Test]
		public void Equality_IgnoresCase()
		{
			var a = new EntityID("Edit_Camera");

			Assert.IsTrue(a == new EntityID("edit_camera"));
			Assert.AreEqual(a.GetHashCode(), new EntityID("EDIT_CAMERA").GetHashCode());
			// Comparing with null through the == operator gives false instead of throwing.
			Assert.IsFalse(a == null);
			Assert.IsTrue(EntityID.Empty.IsInvalid);
			Assert.IsFalse(a.IsInvalid);
		}
	}
}
