/*
 * Validates the override-delete entries of one brick against a scene and reports entries that do
 * not match any entity. For each entity id the brick lists as override-deleted, the id is looked
 * up in the scene. An id with no matching entity produces an error issue built around a
 * placeholder entity named "unknown:" plus the id, with a fixer attached. Ids that resolve to an
 * entity produce no issue.
 */
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
    public static class OverrideDeleteConstraints
	{
		public static void CheckOverrideDeletesValid( Scene scene, BrickFile overridingBrick, IIssueFactory issueFactory )
		{
			var overrideDeletes = overridingBrick.OverrideDeletes;

			foreach ( var entityIdToDelete in overrideDeletes )
			{
				var entity = scene.FindEntity( entityIdToDelete );
				
				if( entity == null )
				{
					string fakeName = string.Format( "unknown:{0}", entityIdToDelete );
					// The dummy stands in for the missing entity so the issue still has an entity
					// to point at and to display by name.
					var namedEntityIDDummy = Entity.CreateIdentityIdDummy( entityIdToDelete, fakeName );
					
					issueFactory.Create( IssueType.InvalidEntityReferenceIssue, IssueSeverity.ERROR, null, namedEntityIDDummy, overridingBrick, null, InvalidOverrideDeletedEntityReferenceIssueFixer.Instance, null, null, "Override-deleted entity does not exist." );
				}
			}
		}
	}
}
