/*
 * Exposes an entity's Name as a single read-write field, with "(Name)" as both the accessor name
 * and the field name. GetFields yields that one field every time, and get and set read or assign
 * EntityData.Name directly.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
	public sealed class EntityDataNameAccessor
			: Singleton<EntityDataNameAccessor>, IEntityDataReadWriteAccessor
	{
		private const string ACCESSOR_NAME = "(Name)";

		private const string FIELD_NAME = "(Name)";

		public string Name
		{
			get { return EntityDataNameAccessor.ACCESSOR_NAME; }
		}

		/// <summary>
		/// Shared key that pairs the accessor name with its only field. GetFields yields its
		/// FieldName.
		/// </summary>
		public static readonly FieldKey field = new FieldKey(ACCESSOR_NAME, new FieldName(FIELD_NAME));

		private EntityDataNameAccessor()
		{
		}

		public IEnumerable<FieldName> GetFields(EntityData entityData)
		{
			yield return field.FieldName;
		}

		public object GetValue(EntityData entityData, string fieldName)
		{
			G2Debug.Assert(fieldName == EntityDataNameAccessor.FIELD_NAME);
			return entityData.Name;
		}

		public void SetValue(EntityData entityData, string fieldName, object value)
		{
			// GetValue compares the name exactly, but setting accepts the field name in any letter
			// case.
			G2Debug.Assert(fieldName.Equals(EntityDataNameAccessor.FIELD_NAME, System.StringComparison.InvariantCultureIgnoreCase));
			entityData.Name = (string) value;
		}
	}
}
