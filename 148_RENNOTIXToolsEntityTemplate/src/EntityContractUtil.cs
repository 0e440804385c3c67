/*
 * Decides whether entities and contracts match. A contract name X maps to the interface name
 * ZXEntity, names are compared case-insensitively, and an empty contract is treated like "Entity".
 * EntitySupportsContract first asks the entity's type, then follows the entity's exposed
 * interfaces down through child entities. CompositeEntityContract gathers every name that aspects
 * declare differently into one message list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	/// Contracts of exposed entities. "Entity" (or no contract) is upheld by every entity; any
	/// other contract X is the interface ZXEntity, e.g. "Spatial" is ZSpatialEntity.
	/// </summary>
	public class EntityContractUtil
	{
		public const string EntityContract = "Entity";

		public static string GetContractInterface(string contract)
		{
			return "Z" + contract + "Entity";
		}

		private static bool IsEntityContract(string contract)
		{
			// Null, empty and any casing of "Entity" all count as the contract every entity
			// upholds.
			return string.IsNullOrEmpty(contract) || string.Equals(contract, EntityContract, StringComparison.OrdinalIgnoreCase);
		}

		public bool ContractConformsToContract(string contract, string otherContract, GenericDelegates.Func<DynamicType, ResourceID> getDataDynamicType)
		{
			// Any contract conforms to "Entity". Otherwise only a case-insensitive name match
			// counts, so ("Entity", "Spatial") is false while ("Spatial", "Entity") is true.
			if (IsEntityContract(otherContract))
				return true;
			return string.Equals(contract, otherContract, StringComparison.OrdinalIgnoreCase);
		}

		public bool ContractSupportsInterface(string contract, string interfaceName)
		{
			if (string.IsNullOrEmpty(interfaceName))
				return false;
			// The universal contract maps to no interface. ("Spatial", "zspatialentity") is true
			// because the comparison ignores case.
			return !IsEntityContract(contract) && string.Equals(GetContractInterface(contract), interfaceName, StringComparison.OrdinalIgnoreCase);
		}

		public bool EntitySupportsContract(EntityType entityType, EntityData entity, GenericDelegates.Func<EntityType, EntityData> entityTypeResolver, GenericDelegates.Func<DynamicType, ResourceID> getDataDynamicType, string contract)
		{
			if (entity == null)
				return false;
			if (IsEntityContract(contract))
				return true;
			string interfaceName = GetContractInterface(contract);
			// The type is checked first: its SupportedTypes must hold the interface name itself,
			// e.g. ZSpatialEntity for "Spatial".
			if (entityType != null && entityType.SupportedTypes.Contains(interfaceName))
				return true;
			EntityReference exposedFrom;
			if (!entity.ExposedInterfaces.TryGetValue(interfaceName, out exposedFrom))
				return false;
			// Only the entity ID of the exposing reference is used, looked up among the entity's
			// children. A missing child, or one that is the entity itself, ends the search with
			// false before the recursive call.
			EntityData exposing = entity.FindChild(exposedFrom.entityID);
			if (exposing == null || exposing == entity)
				return false;
			return EntitySupportsContract(entityTypeResolver(exposing), exposing, entityTypeResolver, getDataDynamicType, contract);
		}
	}

	/// <summary>
	/// The contract of an entity made of several aspect types.
	/// </summary>
	public static class CompositeEntityContract
	{
		public class Conflicts
		{
			public readonly List<string> messages = new List<string>();

			public override string ToString()
			{
				return string.Join("\n", messages.ToArray());
			}
		}

		/// <summary>
		/// Aspects conflict where they declare a property, pin or exposed entity of the same name
		/// differently. Null when there is no conflict.
		/// </summary>
		public static Conflicts CheckForConflicts(IEnumerable<EntityType> aspects)
		{
			var conflicts = new Conflicts();
			var properties = new Dictionary<string, KeyValuePair<EntityType, ResourceID>>();
			var exposed = new Dictionary<string, KeyValuePair<EntityType, string>>();
			foreach (var aspect in aspects)
			{
				foreach (var property in aspect.PropertyInfos)
				{
					KeyValuePair<EntityType, ResourceID> first;
					// The first aspect to declare a name becomes the reference. Each later aspect
					// with a different data type adds one message against it, so int in A and
					// float in both B and C gives two messages, both naming A.
					if (!properties.TryGetValue(property.Name, out first))
						properties.Add(property.Name, new KeyValuePair<EntityType, ResourceID>(aspect, property.DataTypeID));
					else if (!Equals(first.Value, property.DataTypeID))
						conflicts.messages.Add(string.Format("property '{0}': {1} in {2}, {3} in {4}", property.Name, first.Value, first.Key.TypeName, property.DataTypeID, aspect.TypeName));
				}
				// Exposed entities are compared by upheld contract using string inequality, which
				// is case-sensitive, unlike the checks in EntityContractUtil.
				foreach (var info in aspect.ExposedEntityInfos)
				{
					KeyValuePair<EntityType, string> first;
					if (!exposed.TryGetValue(info.Name, out first))
						exposed.Add(info.Name, new KeyValuePair<EntityType, string>(aspect, info.UpheldContract));
					else if (first.Value != info.UpheldContract)
						conflicts.messages.Add(string.Format("exposed entity '{0}': {1} in {2}, {3} in {4}", info.Name, first.Value, first.Key.TypeName, info.UpheldContract, aspect.TypeName));
				}
			}
			return conflicts.messages.Count == 0 ? null : conflicts;
		}
	}
}
