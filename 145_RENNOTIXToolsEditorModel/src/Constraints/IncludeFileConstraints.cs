/*
 * Checks whether include-file operations (create, merge, make non-sticky, delete) may proceed and
 * lists the files each would check out or remove. Each check takes an optional earlier
 * ConstraintResult, builds on it through ConstraintResult.Initialize, and hands it on to the
 * brick-file checks, so one result gathers the verdicts and file lists of a whole chain. Deletion
 * is the involved path: it expands the deleted entities to their descendants, refuses if any
 * include root among them is stored in the scene file, and then splits the affected files into
 * those to check out and those to remove.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
	public static class IncludeFileConstraints
	{
		public static ConstraintResult CheckResourceIDNonEmptyConstraint( ResourceID resourceID, ConstraintResult previousResult = null )
		{
			ConstraintResult result = ConstraintResult.Initialize( previousResult );

			// A resource id that reports IsEmpty is a hard refusal, because a new include file
			// needs a resource to be stored under.
			if ( resourceID.IsEmpty )
			{
				result.Disallow( ConstraintCategory.HARD, "Resource id is empty" );
			}
			
			return( result );
		}

		public static ConstraintResult CheckCreateIncludeFileConstraint( Entity newIncludeRoot, ResourceID newIncludeResourceID, ConstraintResult previousResult = null )
		{
			ConstraintResult result = ConstraintResult.Initialize( previousResult );
		    
            CheckResourceIDNonEmptyConstraint( newIncludeResourceID, result );

			BrickFileConstraints.CheckContainedInActiveBrickConstraint( newIncludeRoot, result );

			// The file that now holds the new root is checked out, together with any include files
			// directly below the root, since the new include file sits between them.
			result.AddFilesToCheckOut( newIncludeRoot.StorageManager );
			result.AddFilesToCheckOut( IncludeFile.GetIncludeFilesDirectlyBelowEntity( newIncludeRoot ) );
			
			return( result );
		}
		
		public static ConstraintResult CheckMergeIncludeFileConstraint( Entity includeRoot, ConstraintResult previousResult = null )
		{
			ConstraintResult result = ConstraintResult.Initialize( previousResult );
			
			BrickFileConstraints.CheckContainedInActiveBrickConstraint( includeRoot, result );
			
			// On a merge the parent's file takes in the include's content, so it is checked out,
			// while the include root's own file is marked for removal.
			result.AddFilesToCheckOut( includeRoot.Parent.StorageManager );
			result.AddFilesToCheckOut( IncludeFile.GetIncludeFilesDirectlyBelowEntity( includeRoot ) );
			result.AddFilesToRemove( includeRoot.StorageManager );

			return( result );
		}

		public static ConstraintResult CheckMakeIncludeFileNonStickyConstraint( Entity includeRoot, ConstraintResult previousResult = null )
		{
			ConstraintResult result = ConstraintResult.Initialize( previousResult );
			
			BrickFileConstraints.CheckContainedInActiveBrickConstraint( includeRoot, result );
			
			// Making the include non-sticky touches only the include file itself, so that is the
			// only file checked out.
			result.AddFilesToCheckOut( includeRoot.StorageManager );

			return( result );
		}

		public static ConstraintResult CheckDeleteIncludeFilesConstraint( EntityFile sceneEntityFile, IEnumerable< Entity > entitiesToDelete, ConstraintResult previousResult = null )
		{
			ConstraintResult result = ConstraintResult.Initialize( previousResult );
			
			// Each stage returns as soon as the result is disallowed, so later and costlier checks
			// never run on a refused delete.
			if ( !result.IsAllowed )
			{
				return( result );
			}

			result = BrickFileConstraints.CheckContainedInActiveBrickConstraint( entitiesToDelete, result );

			if ( !result.IsAllowed )
			{
				return( result );
			}

			ResourceID sceneFileResourceId = sceneEntityFile.ResourceID;

			// Descendants are included because deleting an entity also deletes any include roots
			// nested anywhere below it.
			var allAffectedEntities = Util.GetEntitiesAndDescendants( entitiesToDelete );
			Entity[] includeRootsToDelete = allAffectedEntities.Where( entity => entity.IsIncludeRoot ).ToArray();

			if ( includeRootsToDelete.IsEmpty() )
			{
				return( result );
			}

			foreach ( Entity includeRootToDelete in includeRootsToDelete )
			{
				result = CheckIsNotActiveIncludeFileConstraint( sceneFileResourceId, includeRootToDelete, result );

				if( !result.IsAllowed )
				{
					return( result );
				}
			}

            // The files that hold each root's parent must be checked out, because deleting a root
            // changes the file that contains it.
            HashSet< EntityFile > usedIncludeFiles = includeRootsToDelete.Select( e => e.Parent.StorageManager ).ToHashSet();

			IEnumerable< IncludeFile > affectedIncludeFiles = includeRootsToDelete.SelectMany( IncludeFile.GetIncludeFilesDirectlyBelowEntity );
			HashSet< EntityFile > possiblyRemovedIncludeFiles = affectedIncludeFiles.Concat( includeRootsToDelete.Select( i => i.StorageManager ) ).ToHashSet();

			// Files that will be removed are taken out of the check-out set. For example, if
			// include root B sits inside include root A and both are deleted, B's parent file is
			// A's file, which is removed rather than checked out.
			CollectionUtil.RemoveRange( usedIncludeFiles, possiblyRemovedIncludeFiles );

			result.AddFilesToCheckOut( usedIncludeFiles );
			result.AddFilesToRemove( possiblyRemovedIncludeFiles );

			return( result );
		}

		public static ConstraintResult CheckIsNotActiveIncludeFileConstraint( ResourceID sceneFileResourceId, Entity entity, ConstraintResult previousResult = null )
		{
         	ConstraintResult result = ConstraintResult.Initialize( previousResult );

       	    // This check does nothing if the result is already disallowed. It refuses only an
       	    // include root whose stored resource equals the scene file's resource.
       	    if ( result.IsAllowed && entity.IsIncludeRoot && entity.StoredInResource == sceneFileResourceId )
			{
				result.Disallow( ConstraintCategory.HARD, "{0} is an active include file", entity.StorageManagerLocal.Name );
			}

			return ( result );
        }


	}
}
