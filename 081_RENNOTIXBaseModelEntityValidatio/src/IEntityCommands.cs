using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Base.Model.EntityValidation
{
	/// <summary>
	/// Scene edit operations available to fixes while they are applied.
	/// </summary>
	public interface IEntityCommands
	{
		/// <summary>
		/// Sets an id on an entity, moving it into the map of identified entities.
		/// </summary>
		/// <param name="entityData">The entity to identify and remove local references for.</param>
		/// <param name="newEntityID">The new identity</param>
		void SetEntityIDAndRemoveLocalReferences(EntityData entityData, EntityID newEntityID);
	}
}
