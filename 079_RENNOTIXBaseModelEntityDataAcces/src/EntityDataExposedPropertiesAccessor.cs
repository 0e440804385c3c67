/*
 * Presents an entity's exposed properties as list fields keyed by each ExposedPropertyInfo's Name
 * and labelled with its DisplayName. Get and set turn the name into an index, assert that it was
 * found, and then read or replace the whole info object in that slot. Add and remove hand the work
 * to the entity.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
	public sealed class EntityDataExposedPropertiesAccessor
			: Singleton<EntityDataExposedPropertiesAccessor>, IEntityDataListAccessor
	{
		public string Name
		{
			get { return "(Exposed properties)"; }
		}

		private EntityDataExposedPropertiesAccessor()
		{
		}

		public IEnumerable<FieldName> GetFields(EntityData entityData)
		{
			foreach (var info in entityData.ExposedPropertyInfos)
				yield return new FieldName(info.Name, info.DisplayName);
		}

		public object GetValue(EntityData entityData, string fieldName)
		{
			int i = entityData.GetExposedPropertyIndex(fieldName);
			G2Debug.Assert(i != -1, string.Format("Unknown field name {0}", fieldName));
			return entityData.ExposedPropertyInfos[i];
		}

		/// <summary>
		/// Replaces the stored info in place, so the list keeps its order and length. The value
		/// must be an ExposedPropertyInfo, or the cast throws.
		/// </summary>
		public void SetValue(EntityData entityData, string fieldName, object value)
		{
			int i = entityData.GetExposedPropertyIndex(fieldName);
			G2Debug.Assert(i != -1, string.Format("Unknown field name {0}", fieldName));
			entityData.ExposedPropertyInfos[i] = (ExposedPropertyInfo) value;
		}

		public void AddField(EntityData entityData, string fieldName, object value)
		{
			var propertyInfo = ((ExposedPropertyInfo) value);
			G2Debug.Assert(propertyInfo.Name == fieldName);
			entityData.AddExposedProperty(propertyInfo);
		}

		public void RemoveField(EntityData entityData, string fieldName)
		{
			entityData.RemoveExposedProperty(fieldName);
		}
	}
}
