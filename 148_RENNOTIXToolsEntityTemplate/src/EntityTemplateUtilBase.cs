using System;
using System.Collections.Generic;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	/// Entity lookup, reference resolving and transform helpers shared by the template utils.
	/// Subclasses fill entityIdToEntityMap and say how property values and spatiality are found.
	/// </summary>
	public abstract class EntityTemplateUtilBase
	{
		protected readonly Dictionary<EntityID, EntityData> entityIdToEntityMap = new Dictionary<EntityID, EntityData>();
		private readonly EntityData root;

		protected EntityTemplateUtilBase(EntityData root)
		{
			this.root = root;
		}

		public EntityData Root
		{
			get { return root; }
		}

		public abstract bool TryGetPropertyValue<T>(EntityData entity, string propertyName, out T value);

		protected abstract bool IsSpatial(EntityData entity);

		public EntityData FindEntity(EntityID id)
		{
			EntityData entity;
			return entityIdToEntityMap.TryGetValue(id, out entity) ? entity : null;
		}

		/// <summary>
		/// Follows exposed entities until a reference names the entity itself; null when an entity
		/// or an exposing is unknown.
		/// </summary>
		public EntityData ResolveEntityReference(EntityReference reference)
		{
			while (reference != null && !reference.IsNull)
			{
				EntityData entity = FindEntity(reference.entityID);
				if (entity == null || string.IsNullOrEmpty(reference.exposedEntity))
					return entity;
				EntityReference next;
				if (!entity.ExposedEntities.TryGetValue(reference.exposedEntity, out next))
					return null;
				reference = next;
			}
			return null;
		}

		public Matrix43 GetObjectToParentTransform(EntityData entity)
		{
			Matrix43 transform;
			return TryGetPropertyValue(entity, "m_mTransform", out transform) ? transform : Matrix43.Identity;
		}

		/// <summary>
		/// The spatial entity m_eidParent points at, or null.
		/// </summary>
		public EntityData GetTransformParentEntityData(EntityData entity)
		{
			EntityReference reference;
			if (!TryGetPropertyValue(entity, "m_eidParent", out reference))
				return null;
			EntityData parent = ResolveEntityReference(reference);
			return parent != null && IsSpatial(parent) ? parent : null;
		}
	}
}
