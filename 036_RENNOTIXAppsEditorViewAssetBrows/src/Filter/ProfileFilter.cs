/*
 * Decides whether an asset, resource ID or tree view model is visible under one named profile read
 * from a Profile XML element. Load turns the element's flags into three exclude-all switches and
 * its ExcludeType children into a set of dotted extensions. It turns its IncludePath and
 * ExcludePath children into a tree of FilterNode rules under a root with an empty path. Every
 * IsShown overload first applies the entity and resource switches, then goes through
 * IsShown(string), which rejects excluded extensions and asks the rule tree. Without an XML node
 * there are no rules or switches, and everything is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Properties;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public class ProfileFilter : AbstractFilter
	{
		private const    string                NO_PROFILE              = "No Profile";
		private const    string                UNAMED_PROFILE          = "Unnamed";
		private const    string                NAME_KEY                = "Name";
		private const    string                ATTRIBUTE_KEY           = "value";
		private const    string                EXCLUDE_PATH_KEY        = "ExcludePath";
		private const    string                INCLUDE_PATH_KEY        = "IncludePath";
		private const    string                EXCLUDE_TYPE_KEY        = "ExcludeType";
		private const    string                EXCLUDE_ALL_PATHS_KEY   = "ExcludeAllPaths";
		private const    string                EXCLUDE_ALL_ENTITIES_KEY = "ExcludeAllEntities";
		private const    string                EXCLUDE_ALL_RESOURCES_KEY = "ExcludeAllResources";
		private const    StringComparison      STRING_COMPARISON       = StringComparison.InvariantCultureIgnoreCase;
		/// <summary>
		/// Holds each ExcludeType value with a leading dot added and compares them
		/// case-insensitively, e.g. "png" is stored as ".png".
		/// </summary>
		private readonly HashSet<string>       excludedTypes           = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Root of the path rule tree. Its empty path prefixes every query, and its None mode
		/// passes on the starting visibility chosen in IsShown(string).
		/// </summary>
		private readonly FilterNode            rootFilterNode          = new FilterNode(string.Empty, FilterNode.Mode.None);
		private          bool                  excludeAllPaths;
		private          bool                  excludeAllEntities;
		private          bool                  excludeAllResources;
		public ProfileFilter(AssetBrowserView parentView, XmlNode filterNode) : base(parentView)
		{
			ProfileName = UNAMED_PROFILE;
			Load(filterNode);
		}

		public ProfileFilter(AssetBrowserView parentView) : base(parentView)
		{
			ProfileName = NO_PROFILE;
		}

		public override bool IsShown(Asset asset)
		{
			return IsShown(asset.Type, asset.IsTemplate, asset.FullPath);
		}

		public override bool IsShown(AssetAbstractViewModel viewModel)
		{
			// The placeholder model is always shown, before any switch is checked.
			if (ReferenceEquals(viewModel, EntityViewModel.PLACE_HOLDER_MODEL))
				return true;

			bool isEntity = viewModel.IsEntity;

			// An entity is kept under excludeAllEntities when a template lies in its subtree, so
			// the template stays reachable.
			if (isEntity && excludeAllEntities && !viewModel.HasTemplateInSubTree)
				return false;

			// Under excludeAllResources a non-entity node survives only if an entity or template
			// lies beneath it. Such nodes, and entities, still go through the path rules.
			if (excludeAllResources)
			{
				if (viewModel.HasEntityInSubTree)
				{
					return IsShown(viewModel.FullPath);
				}

				if (!isEntity && !viewModel.HasTemplateInSubTree)
				{
					return false;
				}
			}

			return IsShown(viewModel.FullPath);
		}

		public override bool IsShown(ResourceID resourceID)
		{
			var assetType  = Asset.TypeFromID(resourceID, resourceID.Extension);
			var isTemplate = Asset.IsTemplateExtension(resourceID.Extension);

			return IsShown(assetType, isTemplate, PathFromResourceID(resourceID));
		}

		public bool ExcludesType(string extension)
		{
			return excludedTypes.Contains(extension);
		}

		public override IEnumerable<string> GetViewModelFilterProperties()
		{
			return new[] {"IsEntity", "HasTemplateInSubTree", "FullPath", "HasEntityInSubTree"};
		}

		public string ProfileName
		{
			get;
			private set;
		}

		private static bool ReadBooleanAttribute(XmlAttributeCollection attributeCollection, string attributeKey)
		{
			// A missing attribute counts as false; a value other than true or false makes
			// bool.Parse throw.
			XmlAttribute attribute = attributeCollection[attributeKey];

			return attribute != null && bool.Parse(attribute.Value);
		}

		private static bool ContainsType(string path, string type)
		{
			return path.EndsWith(type, StringComparison.InvariantCultureIgnoreCase) || path.IndexOf(type + "/", StringComparison.InvariantCultureIgnoreCase) >= 0;
		}

		protected bool IsShown(string assetPath)
		{
			// An empty path is shown unless all entities are excluded.
			if (assetPath.Length == 0)
				return !excludeAllEntities;

			// With ExcludeAllPaths set, the root starts hidden, so only paths reached through
			// Include rules are shown.
			return !IsExcludedType(assetPath) && rootFilterNode.IsShown(assetPath, !excludeAllPaths);
		}

		private bool IsShown(Asset.AssetType type, bool isTemplate, string fullPath)
		{
			// Templates pass both switches; only their path rules apply.
			if (type == Asset.AssetType.Entity && !isTemplate && excludeAllEntities)
				return false;
			if (type != Asset.AssetType.Entity && !isTemplate && excludeAllResources)
				return false;
			return IsShown(fullPath);
		}

		private bool IsExcludedType(string assetPath)
		{
			return excludedTypes.Any(type => ContainsType(assetPath, type));
		}

		private void Load(XmlNode profileNode)
		{
			G2Debug.Assert(profileNode.Name.Equals("Profile", StringComparison.InvariantCultureIgnoreCase));

			if (profileNode.Attributes != null)
			{
				XmlAttribute attribute = profileNode.Attributes[NAME_KEY];
				if (attribute != null)
				{
					ProfileName = attribute.Value;
				}

				excludeAllPaths = ReadBooleanAttribute(profileNode.Attributes, EXCLUDE_ALL_PATHS_KEY);
				excludeAllEntities = ReadBooleanAttribute(profileNode.Attributes, EXCLUDE_ALL_ENTITIES_KEY);
				excludeAllResources = ReadBooleanAttribute(profileNode.Attributes, EXCLUDE_ALL_RESOURCES_KEY);
			}

			// These sets drop repeated values by case-sensitive comparison, although later
			// matching ignores case.
			var excludedPaths = new HashSet<string>();
			var includedPaths = new HashSet<string>();
			// Only children with a non-empty value attribute are read. Unknown tags are logged as
			// errors and skipped.
			foreach (var nodeInfo in profileNode.ChildNodes.OfType<XmlNode>().Where(node => node.Attributes != null).Select(node => new {node.Name, Value = node.Attributes[ATTRIBUTE_KEY]?.Value}).Where(nodeInfo => !string.IsNullOrEmpty(nodeInfo.Value)))
			{
				if (nodeInfo.Name.Equals(EXCLUDE_PATH_KEY, StringComparison.InvariantCultureIgnoreCase))
				{
					excludedPaths.Add(nodeInfo.Value);
				}
				else if (nodeInfo.Name.Equals(INCLUDE_PATH_KEY, StringComparison.InvariantCultureIgnoreCase))
				{
					includedPaths.Add(nodeInfo.Value);
				}
				else if (nodeInfo.Name.Equals(EXCLUDE_TYPE_KEY, StringComparison.InvariantCultureIgnoreCase))
				{
					excludedTypes.Add("." + nodeInfo.Value);
				}
				else
				{
					TraceSink.PostError("AssetBrowser", "Wrong XML tag: {0} found in Profile {1}", nodeInfo.Name, ProfileName);
				}
			}

			// A path listed both as include and as exclude yields two entries, since their modes
			// differ.
			var paths = excludedPaths.Select(x => new {Path = x, Mode = FilterNode.Mode.Exclude})
				.Union(
					includedPaths.Select(x => new {Path = x, Mode = FilterNode.Mode.Include})
				).ToList();

			// Sorting puts each path before the longer paths it prefixes, so AddChild meets
			// parents before descendants and can nest them. For equal paths the exclude entry
			// comes first and the include is nested under it, so the include wins at and below
			// that path.
			paths = paths.OrderBy(x => x.Path).ToList();

			foreach (var filterNode in paths.Select(x => new FilterNode(x.Path, x.Mode)))
			{
				rootFilterNode.AddChild(filterNode);
			}
		}

		/// <summary>
		/// A path rule: queries beginning with its path take its mode, and its children hold longer
		/// rules whose paths start with its own.
		/// </summary>
		private class FilterNode
		{
			private readonly string                   path;
			private readonly Mode                     mode;
			private readonly HashSet<FilterNode>      children = new HashSet<FilterNode>();

			public FilterNode(string path, Mode mode)
			{
				this.path = path;
				this.mode = mode;
			}

			/// <summary>
			/// Shows the query if any child rule on its route, or lying below it, shows it, so a
			/// folder stays visible when a deeper rule includes something. With Exclude "Art"
			/// holding Include "Art/Chars", query "Art" reaches the include through IsParent and is
			/// shown. Query "Art/Props" finds no candidate and takes the exclude's false.
			/// </summary>
			public bool IsShown(string queryPath, bool parentVisibility)
			{
				if (IsChild(queryPath))
				{
					bool nextLayerVisibility = mode switch
					{
						Mode.Include => true,
						Mode.Exclude => false,
						_ => parentVisibility
					};

					var candidates = children.Where(x => x.IsMatch(queryPath)).ToList();

					return candidates.Count == 0 ? nextLayerVisibility : candidates.Any(x => x.IsShown(queryPath, nextLayerVisibility));
				}

				// Reached only for a node lying below the query: an Include shows the query, and
				// any other mode keeps the inherited visibility.
				return mode switch
				{
					Mode.Include => true,
					_ => parentVisibility
				};
			}

			public void AddChild(FilterNode newChild)
			{
				// Nests the new rule under a child whose path is a plain string prefix of it, not
				// split by folder, so "Art/Tex" would take "Art/Textures".
				var similarNode = children.FirstOrDefault(x => newChild.path.StartsWith(x.path));

				if (similarNode != null)
				{
					similarNode.AddChild(newChild);
				}
				else
				{
					children.Add(newChild);
				}
			}

			private bool IsMatch(string queryPath)
			{
				return IsChild(queryPath) || IsParent(queryPath);
			}

			private bool IsChild(string queryPath)
			{
				// Plain prefix test ignoring case; the root's empty path matches every query.
				return queryPath.StartsWith(path, StringComparison.InvariantCultureIgnoreCase);
			}

			private bool IsParent(string queryPath)
			{
				// True when this rule lies below the query; the empty root path never counts.
				return path.Length != 0 && path.StartsWith(queryPath, StringComparison.InvariantCultureIgnoreCase);
			}

			public enum Mode
			{
				Include,
				Exclude,
				None
			}
		}
	}
}
