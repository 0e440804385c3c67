using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Editor.Model.Constraints
{
    public static class ResourceConstraints
	{
        public static ConstraintResult CheckResourcesWritableConstraint( IEnumerable< ResourceID > resources, ConstraintResult result = null )
		{
			result = ConstraintResult.Initialize( result );
			
			// Each resource is checked as read-only through the shared resource database. A single
			// read-only resource refuses the whole set, and an empty set is allowed.
			if ( resources.Any( Singleton<ResourceDatabase>.Instance.IsReadOnly ) )
			{
				result.Disallow( ConstraintCategory.HARD, "Some resources are not writable" );
			}
			
			return result;
		}
	}
}
