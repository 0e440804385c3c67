/*
 * Recognizes template roots and decides whether a template root may be changed. An entity counts
 * as a template root only if it is a direct child of its scene and is stored in a TemplateFile.
 */
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
	public class TemplateFileConstraints
	{
		public static bool IsTemplateRoot( Entity entity )
		{
			return ( entity.Parent == entity.Scene ) && ( entity.StorageManager is TemplateFile );
		}

		public static ConstraintResult CheckChangeTemplateRootConstraint( Entity entity, ConstraintResult previousResult = null )
		{
			ConstraintResult result = ConstraintResult.Initialize( previousResult );
			
         	// The brick check, the template-root test and the collection of check-outs all run in
         	// turn, so files are still collected when one of the earlier checks refuses.
         	BrickFileConstraints.CheckContainedInActiveBrickConstraint( entity, result );
       	    if ( !IsTemplateRoot( entity ) ) 
			{
				result.Disallow( ConstraintCategory.HARD, "Entity '{0}' is not a template root", entity );
			}
       	    
       	    EntityConstraints.CollectEntitiesCheckouts( new []{ entity }, result );
			
			return ( result );
        }
	}
}
