/*
 * Packs entity template resources by choosing a pack type from the source extension and the
 * options, then passing it to a TemplateEntityTypePackerInstance. Caught exceptions are reported
 * through the context and turned into a false result. It also lists the templates in a template
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	/// Handler for pc_entitytemplate files.
	/// </summary>
	public class TemplateEntityTypePacker : IResourcePacker
	{
		public enum PackType { Template, Scene, Brick }

		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
		{
			try
			{
				// Only the presence of each option key matters, and its value is ignored;
				// little-endian output is passed on as the negation of "bigendian".
				bool bigEndian = options.ContainsKey("bigendian");
				bool outputBlueprint = options.ContainsKey("outputBlueprint");
				bool isBrick = string.Compare(sourceID.Extension, "brick", StringComparison.InvariantCultureIgnoreCase) == 0;
				bool packTemplate = options.ContainsKey("packTemplate");
				// A "brick" extension, in any letter case, takes priority over packTemplate; with
				// neither, the pack type is Scene.
				PackType packType = isBrick ? PackType.Brick : (packTemplate ? PackType.Template : PackType.Scene);

				string platform = targetID.PlatformFromExtension;

				TemplateEntityTypePackerInstance packer = new TemplateEntityTypePackerInstance(context);
				packer.PackTemplate(sourceID, targetID, !bigEndian, packType, outputBlueprint, platform);
			}
			catch (ApplicationException e)
			{
				context.ReportError(e.Message);
				return false;
			}
			catch (SerializationException e)
			{
				// Reports each exception in the inner-exception chain, outermost first, and
				// appends "(caused by:)" when another exception follows.
				for (Exception current = e; current != null; current = current.InnerException)
				{
					context.ReportError(current.Message + (current.InnerException == null ? "" : " (caused by:)"));
				}
				return false;
			}
			catch (IOException e)
			{
				context.ReportError(e.Message);
				return false;
			}
			catch (SceneValidationException e)
			{
				context.ReportError(e.Message);
				return false;
			}

			return true;
		}

		public struct TemplateRootInfo
		{
			readonly string name;
			readonly string displayName;
			readonly string category;

			public TemplateRootInfo(string name, string displayName, string category)
			{
				this.displayName = displayName;
				this.name = name;
				this.category = category;
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public string DisplayName
			{
				get
				{
					return this.displayName;
				}
			}

			public string Category
			{
				get
				{
					return this.category;
				}
			}
		}

		/// <summary>
		/// Reads the collection with its includes, adds the include resources to
		/// dynamicDependencies, and returns one entry per direct child of the scene root. Private
		/// children are skipped unless includePrivateTemplates is set.
		/// </summary>
		public static List<TemplateRootInfo> EnumerateTemplatesInCollection(ResourceID templateCollection, ICollection<ResourceID> dynamicDependencies, bool includePrivateTemplates)
		{
			EntitySceneData root = null;
			SceneReadingContext readingContext;
			try
			{
				readingContext = new SceneReadingContext();
				EntityModelSerialization.ReadWithIncludes(templateCollection, readingContext);
				root = readingContext.SceneRoot;

				CollectionUtil.AddRange(dynamicDependencies, readingContext.AllIncludeResources);
			}
			catch (SerializationException e)
			{
				// Rethrown with the collection ID in the message and the original exception as the
				// inner exception.
				throw new SerializationException(string.Format("Invalid template collection: {0}", templateCollection), e);
			}

			List<TemplateRootInfo> result = new List<TemplateRootInfo>();
			foreach (EntityData template in root.Children)
			{
				List<string> displayName = template.AttributeOverrides["DISPLAYNAME"];
				List<string> category    = template.AttributeOverrides["CATEGORY"];
				List<string> isPrivateV  = template.AttributeOverrides["PRIVATE"];
				bool isPrivate = false;
				if (isPrivateV.Count > 0)
				{
					// Only the first PRIVATE value is compared, ignoring case, against "true".
					isPrivate = string.Compare(isPrivateV[0], "true", true) == 0;
				}

				if (includePrivateTemplates || !isPrivate)
				{
					// DisplayName and Category are set only when the attribute has exactly one
					// value; otherwise they are null.
					result.Add(new TemplateRootInfo(template.Name, displayName.Count == 1 ? displayName[0] : null, category.Count == 1 ? category[0] : null));
				}
			}

			return result;
		}
	}
}
