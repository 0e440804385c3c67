/*
 * Helpers over sequences of entity-list items. They collect the resource IDs the items point to,
 * filter items by their scene resource, and resolve items to entities in an open document's scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using Base = RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityListModel
{
	public static class EntityListUtil
	{
		/// <summary>
		/// Gathers only each item's SceneResourceID into a Set, eagerly, so an empty input gives an
		/// empty result.
		/// </summary>
		public static IEnumerable<ResourceID> GetMainDocumentResourceIDsFromItems(this IEnumerable<EntityListItem> items)
		{
			Set<ResourceID> resourcesIDs = new Set<ResourceID>();
			foreach (EntityListItem item in items)
			{
				resourcesIDs.Add(item.SceneResourceID);
			}
			return resourcesIDs;
		}

		/// <summary>
		/// Unlike the method above, this is not an extension method, and it adds both resource IDs
		/// per item.
		/// </summary>
		public static IEnumerable<ResourceID> GetReferencedDocumentResourceIDsFromItems(IEnumerable<EntityListItem> items)
		{
			Set<ResourceID> resourcesIDs = new Set<ResourceID>();
			foreach (EntityListItem item in items)
			{
				resourcesIDs.Add(item.SceneResourceID);
				resourcesIDs.Add(item.StoredInResourceID);
			}
			return resourcesIDs;
		}

		/// <summary>
		/// Lazy query: the filter runs again on every enumeration, so later changes to items are
		/// seen.
		/// </summary>
		public static IEnumerable<EntityListItem> GetItemsInDocument(this IEnumerable<EntityListItem> items, ResourceID mainResourceID)
		{
			return from item in items where item.SceneResourceID.Equals(mainResourceID) select item;
		}

		public static IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> GetEntitiesInDocument(IEnumerable<EntityListItem> items, RENNOTIX.Editor.Services.IEntityDocument document)
		{
			Scene scene = document.SceneEntity;

			// FindEntity runs once for each item whose scene matches the document's main resource.
			var x = from item in items
					where item.SceneResourceID == document.MainResource
					select new { item = item, entity = scene.FindEntity(item.EntityID) };

			// Items whose EntityID is not found in the scene are dropped rather than returned as
			// null.
			return (from t in x where t.entity != null select t.entity);
		}
	}
}
