/*
 * Treats an entity's extra data as a keyed list of fields whose names are the extra-data keys,
 * with no separate display name. Set and remove first assert that the key exists. Add writes
 * through SetExtraData with no such check, so adding a key that is already present replaces its
 * value.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
	public sealed class EntityDataExtraDataAccessor
			: Singleton<EntityDataExtraDataAccessor>, IEntityDataListAccessor
	{
		public string Name
		{
			get { return "(Extra Data)"; }
		}

		private EntityDataExtraDataAccessor()
		{
		}

		public IEnumerable<FieldName> GetFields(EntityData entityData)
		{
			foreach (string key in entityData.ExtraDataKeys)
				yield return new FieldName(key);
		}

		public object GetValue(EntityData entityData, string fieldName)
		{
			object value;
			// TryGetExtraData puts the lookup result into value. A missing key is reported through
			// Fail before the return.
			if (!entityData.TryGetExtraData(fieldName, out value))
				G2Debug.Fail(string.Format("Unknown field {0}", fieldName));

			return value;
		}

		public void SetValue(EntityData entityData, string fieldName, object value)
		{
			VerifyExists(entityData, fieldName);
			entityData.SetExtraData(fieldName, value);
		}

		public void AddField(EntityData entityData, string fieldName, object value)
		{
			entityData.SetExtraData(fieldName, value);
		}

		public void RemoveField(EntityData entityData, string fieldName)
		{
			VerifyExists(entityData, fieldName);
			entityData.RemoveExtraData(fieldName);
		}

		/// <summary>
		/// Looks up the key only to feed the assert, and the fetched value is thrown away.
		/// </summary>
		private static void VerifyExists(EntityData entityData, string fieldName)
		{
			object value;
			bool exists = entityData.TryGetExtraData(fieldName, out value);
			G2Debug.Assert(exists, string.Format("Unknown field name {0}", fieldName));
		}
	}
}
