/*
 * Exposes an entity's parent as one read-write field named "(Parent)". Its value is the parent's
 * EntityID, or null when there is no parent. Setting turns the ID into an entity through the
 * injected lookup or, if there is none, through the entity's own scene. It then attaches, moves or
 * detaches the entity.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityDataAccess
{
	public sealed class EntityDataParentAccessor
			: Singleton<EntityDataParentAccessor>, IEntityDataReadWriteAccessor
	{
		private readonly Func<EntityID, EntityData> findEntity;

		public EntityDataParentAccessor(Func<EntityID, EntityData> findEntity)
		{
			this.findEntity = findEntity;
		}

		/// <summary>
		/// Leaves findEntity null, so SetValue falls back to searching entityData.Scene.
		/// </summary>
		[UsedImplicitly]
		private EntityDataParentAccessor()
		{
		}

		public string Name
		{
			get { return "(Parent)"; }
		}

		public IEnumerable<FieldName> GetFields(EntityData entityData)
		{
			yield return new FieldName(Name);
		}

		public object GetValue(EntityData entityData, string fieldParent)
		{
			G2Debug.Assert(fieldParent == Name);
			return entityData.Parent != null ? entityData.Parent.ID : null;
		}

		public void SetValue(EntityData entityData, string fieldName, object value)
		{
			var parentEntityID = (EntityID) value;

			// A null value gives a null parent without any lookup, and that null means detach.
			EntityData parent = GetEntityData(findEntity ?? new Func<EntityID, EntityData>(id => entityData.Scene.FindEntity(id)), parentEntityID);
			EntityData oldParent = entityData.Parent;

			// A new parent plus an old one moves the entity between them, and a new parent alone
			// adds it as a child. Null with an old parent removes it. Null with no parent does
			// nothing.
			if (parent != null)
			{
				if (oldParent != null)
					EntityData.MoveEntities(new[] { entityData }, oldParent, parent);
				else
					parent.AddChild(entityData);
			}
			else
			{
				if (oldParent != null)
					oldParent.RemoveChild(entityData, true);
			}
		}

		private static EntityData GetEntityData(Func<EntityID, EntityData> findEntity, EntityID entityID)
		{
			if (entityID == null)
				return null;

			var entityData = findEntity(entityID);
			G2Debug.Assert(entityData != null, "No such entity {0}", entityID);
			return entityData;
		}
	}
}
