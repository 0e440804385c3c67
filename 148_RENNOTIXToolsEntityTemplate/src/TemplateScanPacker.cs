/*
 * Scans a template collection and writes scan data that lists one subresource per root template it
 * finds. Each subresource gets an id, the source as its parent, and optionally LogicalEntityType
 * and Category properties. Dependencies met while enumerating are registered with the resource
 * database before the scan data is serialized into the target resource. File, IO and serialization
 * failures are reported through the context and turn into a false result, and other exceptions
 * propagate.
 */
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace RENNOTIX.Tools.EntityTemplate
{
	internal class TemplateScanPacker : IResourcePacker
	{
		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
		{			
			string assemblyResourcePrefix = "assembly:/";
			var prefixRegex = new Regex("^assembly:/");
			string suffix = "template";

			string src = sourceID.ToString();
			// The source counts as assembly form only if it both starts with "assembly:/" and ends
			// with "template".
			bool inAssemblyResourceForm = prefixRegex.IsMatch(src);
			if (!src.EndsWith(suffix))
				inAssemblyResourceForm = false;

			string originalEType = null;
			if (inAssemblyResourceForm) {
				// Example: "assembly:/a/b/Foo.template" loses the prefix to give
				// "a/b/Foo.template", then the "template" suffix to give "a/b/Foo.", then becomes
				// "a.b.Foo.", so a root named Bar gets the type "a.b.Foo.Bar".
				originalEType = src.Substring(assemblyResourcePrefix.Length);
				originalEType = originalEType.Substring(0, originalEType.Length - suffix.Length);
				originalEType = originalEType.Replace('/', '.');
			}

			try
			{
				var scanData = new ResourceScanData();
				var subresourcesSeen = new HashSet<ResourceID>();
				var foundDependencies = new HashSet<ResourceID>();

				// foundDependencies is passed into the enumeration and registered afterwards as
				// dynamic dependencies.
				var roots = TemplateEntityTypePacker.EnumerateTemplatesInCollection(sourceID, foundDependencies, false);
				foreach (var root in roots) {
					var subResourceScan = new SubResourceScanData {
						id = new ResourceID(sourceID + "?/" + root.Name + ".entitytemplate"),
						parent = sourceID
					};

					// An explicit DisplayName wins over the derived name; outside assembly form
					// with no DisplayName, no LogicalEntityType is set.
					if (root.DisplayName != null)
						subResourceScan.properties["LogicalEntityType"] = root.DisplayName;
					else if (inAssemblyResourceForm)
						subResourceScan.properties["LogicalEntityType"] = originalEType + root.Name;
					if (root.Category != null)
						subResourceScan.properties["Category"] = root.Category;
					
					// A repeated id stops the whole pack before anything is written to the target.
					if (subresourcesSeen.Contains(subResourceScan.id)) {
						context.ReportError($"Duplicate subresource ids: {subResourceScan.id}");
						context.ReportError("Check casing, resource ids are case insensitive!");
						return false;
					}
					subresourcesSeen.Add(subResourceScan.id);
					scanData.subResources.Add(subResourceScan);
				}

				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(foundDependencies);

				// The target is only created after every root has passed the duplicate check.
				using (var stream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID)) {
					ResourceScanData.Serialize(stream, scanData);
				}
			}
			catch (FileNotFoundException exception)
			{
				// FileNotFoundException derives from IOException, so this handler has to sit
				// before the IOException one to report the file name.
				context.ReportError($"File not found: {exception.FileName}");
				return false;
			}
			catch (IOException exception)
			{
				context.ReportError($"IO error: {exception.Message}");
				return false;
			}
			catch (SerializationException exception)
			{
				context.ReportError($"Serialization error: {exception.Message}");
				return false;
			}
			return true;
		}
	}
}
