/*
 * Packs entity type information for a template. It loads the template root from the source
 * resource while collecting dynamic dependencies. It then hands that root to a
 * TemplateEntityTypeInfoPackerInstance, which writes to the target under the target's lower-cased
 * name. Only ApplicationException becomes a reported error and a false result; other exceptions
 * propagate to the caller.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using System.Collections.Generic;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.EntityTemplate
{
	class PrimEntityTypeInfoPacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
			bool bBigEndian = options.ContainsKey("bigendian");
			string platform = target.PlatformFromExtension;

			try
			{
				HashSet<ResourceID> dynamicDependencies = new HashSet<ResourceID>();
				EntityData templateRoot = EntityTemplateUtil.LoadTemplateRoot(source, dynamicDependencies);
				TemplateEntityTypeInfoPackerInstance  typeInfoPacker = new TemplateEntityTypeInfoPackerInstance(context);
				typeInfoPacker.Pack(templateRoot, target.ToString().ToLowerInvariant(), target, source, dynamicDependencies);
			}
			catch (ApplicationException exception)
			{
				// The message starts with the source resource so the failing input is named in the
				// report.
				context.ReportError(string.Format("{0} : {1}", source, exception.Message));
				return false;
			}
			return true;
		}
	}
}
