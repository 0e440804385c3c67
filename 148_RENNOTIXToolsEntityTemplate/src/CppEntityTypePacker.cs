/*
 * Hands each call to a new CppEntityTypePackerInstance, so per-pack fields such as its dependency
 * set start fresh each time.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.Collections.Generic;

namespace RENNOTIX.Tools.EntityTemplate
{
	class CppEntityTypePacker : IResourcePacker
	{
		public bool PackResource
			(
				IResourcePackerContext	context, 
				ResourceID				sourceID, 
				ResourceID				targetID,
				Dictionary<string, string> options
			)
		{
			CppEntityTypePackerInstance packerInstance = new CppEntityTypePackerInstance();
			return packerInstance.PackResource(context, sourceID, targetID, options);
		}
	}
}
