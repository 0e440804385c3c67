using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
	/// <summary>
	/// Provides access to dynamic type and entity type definitions.
	/// </summary>
	public interface ITypeAccess
	{
		/// <returns>The dynamic type with the given type resource id. May not return null.</returns>
		DynamicType GetDynamicType(ResourceID dataTypeID);


		/// <summary>
		/// Loads an entity type. May also return additional entity types that are loaded initially in the same batch, in case they are used shortly after.
		/// </summary>
		/// <returns>
		/// The entity type with the given type resource id; null if it could not be loaded.
		/// </returns>
		EntityType GetEntityType(ResourceID typeResourceID);

		/// <summary>
		/// Loads an entity type. May also return additional entity types that are loaded initially in the same batch, in case they are used shortly after.
		/// </summary>
		/// <returns>
		/// The entity type with the given type resource id; null if it could not be loaded.
		/// </returns>
		EntityType GetEntityType(ResourceID typeResourceID, out string errorMessage);

		/// <summary>
		/// Loads multiple entity types.
		/// </summary>
		/// <returns>
		/// A map from the requested type resource ids to the corresponding entity types. Any type resource id that
		/// could not be resolved is mapped to null. Any additional types that were loaded are also present in the map.
		/// </returns>
		Dictionary<ResourceID, EntityType> GetEntityTypes(IEnumerable<ResourceID> typeResourceIDs, out Dictionary<ResourceID, string> errorMessages);
	}
}
