using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Base.Model.EntityValidation
{
	/// <summary>
	/// Something that reports errors and warnings of scene in memory.
	/// </summary>
	public interface IValidationRule
	{
	}


	/// <summary>
	/// A validation rule for checking an entire scene.
	/// </summary>
	public interface ISceneValidationRule : IValidationRule
	{
		/// <summary>
		/// Returns false when the scene breaks the rule; fix may then be null when no automatic fix
		/// exists.
		/// </summary>
		bool IsValid(EntitySceneData entitySceneData, ResourceID sceneResourceID, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix);
	}


	/// <summary>
	/// A validation rule for checking a thing in a scene. Will traverse the entire tree.
	/// </summary>
	public interface IEntityValidationRule : IValidationRule
	{
		/// <summary>
		/// Called once for every entity in the scene tree, nested ones included; a false result
		/// with a null fix marks the problem as not fixable.
		/// </summary>
		bool IsValid(EntityData entityData, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix);
	}
}
