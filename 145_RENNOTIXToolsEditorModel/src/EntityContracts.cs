using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.Editor.Model
{
	/// <summary>
	/// Entity contracts as the editor checks them, on the rules of EntityContractUtil: "Entity"
	/// (or none) is upheld by every entity, any other contract X stands for the interface ZXEntity.
	/// </summary>
	public static class EntityContracts
	{
		private static readonly EntityContractUtil contractUtil = new EntityContractUtil();

		public static bool ContractConformsToContract(string contract, string otherContract)
		{
			return contractUtil.ContractConformsToContract(contract, otherContract, TypeInfoManager.GetDynamicType);
		}

		public static bool EntitySupportsContract(Entity entity, string contract)
		{
			return contractUtil.EntitySupportsContract(entity.EntityType, entity.EntityData,
				entityData => Entity.GetProxy(entityData).EntityType, TypeInfoManager.GetDynamicType, contract);
		}

		public static bool EntityTypeSupportsContract(EntityType entityType, string contract)
		{
			return TypesSupportedByContract(contract).All(entityType.SupportedTypes.Contains);
		}

		/// <summary>
		/// "Entity" and the contract X of every interface ZXEntity supported by an entity type loaded so far.
		/// </summary>
		public static IEnumerable<string> GetKnownContracts()
		{
			var contracts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { EntityContractUtil.EntityContract };
			foreach (EntityType entityType in EntityTypeManager.Instance.LoadedEntityTypes.Where(type => type != null))
				foreach (string type in entityType.SupportedTypes)
					if (type.Length > "ZEntity".Length && type.StartsWith("Z") && type.EndsWith("Entity"))
						contracts.Add(type.Substring(1, type.Length - "ZEntity".Length));
			return contracts;
		}

		/// <summary>
		/// The loaded entity type of the contract's interface ZXEntity, or null when none is loaded.
		/// </summary>
		public static EntityType GetContract(string contract)
		{
			string interfaceName = EntityContractUtil.GetContractInterface(contract);
			return EntityTypeManager.Instance.LoadedEntityTypes.FirstOrDefault(type => type != null && string.Equals(type.TypeName, interfaceName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The C++ types an entity must support to uphold the contract.
		/// </summary>
		public static ICollection<string> TypesSupportedByContract(string contract)
		{
			if (string.IsNullOrEmpty(contract) || string.Equals(contract, EntityContractUtil.EntityContract, StringComparison.OrdinalIgnoreCase))
				return new string[0];
			return new[] { EntityContractUtil.GetContractInterface(contract) };
		}
	}
}
