/*
 * Converts the C++ class found in module info for the source ID into an EntityType and serializes
 * it to the target resource. It gives the type its runtime type and blueprint from the target ID.
 * It rejects types with the ABSTRACT attribute and registers all module infos it read as dynamic
 * dependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class CppEntityTypeInfoPacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, System.Collections.Generic.Dictionary<string, string> options)
		{
			var collectedTypes = new ModuleInfoTypeCollection(sourceID.Root);
			// A missing entry, or one that is not a class, yields null through the "as" cast.
			var classInfo = collectedTypes[sourceID] as ClassInfo;

			if (classInfo == null)
			{
				context.ReportError(string.Format("Unable to find type info for type: {0}", sourceID));
				return false;
			}

			try
			{
				EntityType entityType = TypeConverter.ConvertToEntityType(classInfo, collectedTypes);

				// this is actually bad style. It changes the global type information (meaning this object will be corrupted)
				// we should try and work around this if we intend to use it in the future

				string platformString = targetID.PlatformFromExtension;

				// This must happen before serialization so the written type carries IDs derived
				// from the target.
				entityType.SetRuntimeTypeAndBlueprint(targetID);

				// The check runs before the resource is created, so an abstract type leaves no
				// output.
				if (entityType.Attributes.ContainsKey("ABSTRACT"))
				{
					context.ReportError(string.Format("Abstract type : '{0}'", sourceID));
					return false;
				}


				using (Stream resource = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
				{
					using (Stream stream = resource)
					{
						EntityType.Serialize(stream, entityType);
					}
				}

				var dynamicDependencies = collectedTypes.ModuleInfoList.ToList();

				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(dynamicDependencies);		// register dynamic dependencies
			}
			catch (ConvertException exception)
			{
				// Conversion errors are prefixed with the source ID, while other
				// ApplicationExceptions report only their message. IOException is not caught here.
				context.ReportError(string.Format("{0} : {1}", sourceID, exception.Message));
				return false;
			}
			catch (ApplicationException exception)
			{
				context.ReportError(string.Format("{0}", exception.Message));
				return false;
			}

			return true;
		}
	}
}
