using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.RepositoryMigration
{
	public class TokenFixerHelpers
	{
		private const string ITEM_REPOSITORY_PROPERTY_NAME = "m_RepositoryId";
		private const string ITEMREPOSITORYKEY_ENTITYTYPE = "ZItemRepositoryKeyEntity";
		private const string ITEMREPOSITORYKEY_RESOURCE = "[modules:/game.item.moduleinfo?ZItemRepositoryKeyEntity.class].entitytype";
		public const string TOKEN_ID_RESOURCE = "[modules:/game.utils.moduleinfo?ZTokenIDEntity.class].entitytype";

		/// <summary>
		/// Returns the token's m_sName. This is read from the entity itself when it is a
		/// ZTokenIDEntity, or otherwise from the child its template exposes as ZTokenIDEntity.
		/// </summary>
		public static string ExtractTokenString(Entity token)
		{
			// Return null when entity doesn't exist since there is no token name
			if (token == null)
				return null;

			// First check if it is directly what we are looking for
			if (token.TypeResource == new ResourceID(TOKEN_ID_RESOURCE))
			{
				string localName = token.GetPropertyValue("m_sName") as string;
				return localName;
			}

			// Not the direct entity so need to find it
			EntityData td = EntityTemplateUtil.LoadTemplateRoot(token.TypeResource.InnermostSourceResourceID, null);
			if (td == null)
			{
				return null;
			}

			// If it doesn't expose the right interface, then it clearly doesn't have
			// the right entity type.
			EntityReference exposedInterface;
			if (!td.ExposedInterfaces.TryGetValue("ZTokenIDEntity", out exposedInterface))
			{
				return null;
			}

			// I thought that there would be a more formal way to search inside the subentities for the child by ID
			// but this is essentially the way the EntityTemplateEntity.Children does it
			foreach (var dataChild in td.ChildrenRecursive)
			{
				// Only the exposed child is read. If its name is empty the loop goes on, but no
				// other child has a matching ID.
				if (dataChild.ID != exposedInterface.entityID) continue;
				string localName = dataChild.GetPropertyValue("m_sName") as string;
				if (localName.IsNullOrEmpty()) continue;
				return localName;
			}

			return null;
		}

		/// <summary>
		/// Adds a ZItemRepositoryKeyEntity next to the token, with its repository id set to the
		/// record's ID.
		/// </summary>
		public static Entity CreateItemKeyEntity(Record record, Entity tokenEntity)
		{
			var resourceId = new ResourceID(ITEMREPOSITORYKEY_RESOURCE);
			string commonName = record.GetStringValueOrEmptyString("CommonName");
			string newName = "ItemKey_" + commonName;
			// If there is no CommonName, the name would be just "ItemKey_", so the token's name is
			// used instead.
			if (commonName.IsNullOrEmpty())
			{
				// No common name
				newName = "ItemKey_" + tokenEntity.Name;
			}
			newName = EntityNaming.GetValidEntityName(newName);
			// Made unique among the token's siblings, so a second key for the same common name
			// does not clash.
			newName = EntityNaming.GetUniqueEntityName(tokenEntity.Parent, newName);

			var entity = CoreEntityCommands.CreateEntity(tokenEntity.Parent,
				resourceId,
				newName,
				new Dictionary<string, object> { { ITEM_REPOSITORY_PROPERTY_NAME, record.ID_ } },
				true,
				tokenEntity.ContainingBrickFile);

			// Copies the token's graph position so the new key sits at the same place in the
			// graph.
			PointD? graphPos = tokenEntity.GetExtraData("GraphLocalPosition", null) as PointD?;
			if (graphPos.HasValue)
			{
				CoreEntityCommands.SetExtraData("Setting graph position", entity, "GraphLocalPosition", graphPos.Value);
			}

			return entity;
		}

		public static Entity FindItemKeySibling(Entity token, Record record)
		{
			foreach (var sibling in token.Parent.Children)
			{
				if (sibling.SupportedTypes.Contains(ITEMREPOSITORYKEY_ENTITYTYPE))
				{
					// The unboxing cast assumes every item-key sibling has a Guid set for this
					// property.
					var matchingRecord = (Guid)sibling.GetPropertyValue(ITEM_REPOSITORY_PROPERTY_NAME);
					if (matchingRecord == record.ID_)
					{
						return sibling;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Creates at most one key per token for each record. Tokens with no name or no mapped
		/// record are skipped, and a key that already exists is left alone.
		/// </summary>
		public static void CreateItemKeysForTokens(IEnumerable<Entity> tokens, Dictionary<string, Record> tokenRepositoryIdMapping)
		{
			foreach (var token in tokens)
			{
				string tokenName = ExtractTokenString(token);
				Record record = null;
				if (tokenName != null && tokenRepositoryIdMapping.ContainsKey(tokenName))
					record = tokenRepositoryIdMapping[tokenName];
				if (record == null)
				{
					// Orphaned key
					continue;
				}
				var item = FindItemKeySibling(token, record);
				if (item == null)
				{
					CreateItemKeyEntity(record, token);
				}
			}
		}
	}
}
