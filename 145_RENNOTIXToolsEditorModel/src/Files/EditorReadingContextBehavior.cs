/*
 * Reading behavior that ties each reading context to the EntityFile it fills. Nested include and
 * brick resources each get a fresh IncludeFile or BrickFile wrapped in its own behavior. Resources
 * are redirected to recovery copies where one exists.
 */
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Model.Files
{
	public class EditorReadingContextBehavior : ReadingContextBehavior
	{
		#region Properties

		public EntityFile EntityFile { get; set; }

		#endregion

		#region Construction

		public EditorReadingContextBehavior( EntityFile entityFile )
		{
			EntityFile = entityFile;
		}

		#endregion

		#region Overriden Methods

		public override ResourceID PhysicalResource( ResourceID resource )
		{
			// Without global recovery information, or when it holds no file for this resource, the
			// resource is returned unchanged.
			RecoveryInformation recoveryInformation = RecoveryInformation.Global;
			if ( recoveryInformation != null && recoveryInformation.ContainsFileMatchingResourceID( resource ) )
				resource = recoveryInformation.GetRecoveryResourceIDForAssemblyResourceID( resource );
			return resource;
		}

		#endregion

		#region Protected Methods

		protected override IncludeReadingContext CreateIncludeContext( ResourceID resource )
		{
			var file = new IncludeFile( resource );
			return new IncludeReadingContext( CreateBehavior( file ) );
		}

		protected override BrickReadingContext CreateBrickContext( ResourceID resource )
		{
			var file = new BrickFile( resource );
			return new BrickReadingContext( CreateBehavior( file ) );
		}

		#endregion

		#region Private Methods

		private EditorReadingContextBehavior CreateBehavior( EntityFile entityFile )
		{
			return new EditorReadingContextBehavior( entityFile );
		}

		#endregion
	}
}
