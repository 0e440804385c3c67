/*
 * Checks the entity data accessor registry. The built-in name accessor and the "(Properties)"
 * accessor both read an entity's fields, and "(Properties)" also writes them. Lookups succeed only
 * for registered names, and the registry is expected to hold 14 accessors.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EntityDataAccess
{
	[TestFixture]
	public class EntityDataAccessorTests
	{
		[Test]
		public void FieldsAreReadAndWrittenThroughTheManager()
		{
			EntityData door = EntityData.CreateEntity(new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntity.class].entitytype"), "Door");
			door.SetPropertyValue("m_bOpen", true);
			var manager = EntityDataAccessorManager.Instance;

			Assert.AreEqual("Door", manager.GetFieldValue(door, EntityDataNameAccessor.field));

			// The properties accessor lists one field per set property, so with only m_bOpen set,
			// Single() expects exactly that field. SetValue writes straight through to the entity.
			var properties = (IEntityDataReadWriteAccessor)manager.GetAccessor("(Properties)");
			FieldName field = properties.GetFields(door).Single();
			Assert.AreEqual("m_bOpen", field.Name);
			Assert.AreEqual(true, manager.GetFieldValue(door, new FieldKey("(Properties)", field)));
			properties.SetValue(door, "m_bOpen", false);
			Assert.AreEqual(false, door.GetPropertyValue("m_bOpen"));
		}

		[Test]
		public void OnlyRegisteredAccessorsAreFound()
		{
			IEntityDataAccessor accessor;
			Assert.IsTrue(EntityDataAccessorManager.Instance.TryGetAccessor("(Name)", out accessor));
			Assert.IsFalse(EntityDataAccessorManager.Instance.TryGetAccessor("(Aspects)", out accessor));
			Assert.AreEqual(14, EntityDataAccessorManager.Instance.Accessors.Count());
		}
	}
}
