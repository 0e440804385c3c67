/*
 * Resolves which team owns a runtime resource and holds the list of known owners as a singleton.
 * The constructor first registers owners from the ID enum's attributes, then reads ownership rules
 * from the project's editor settings XML into a map keyed by lowercase extension, with each bucket
 * holding (path prefix, owner) pairs sorted longest prefix first. GetOwnerID walks a derived
 * resource back to its root source and normalises the "assembly:" scheme. It then tries the bucket
 * for the resource's extension, then the extension-independent bucket, and falls back to Other. A
 * failed load is kept and rethrown on every lookup, but the owner list stays usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.Model.Budgets
{
	public sealed class RuntimeResourceOwnerFactory : Singleton<RuntimeResourceOwnerFactory>
	{
		/// <summary>
		/// Plain dictionary lookup, so an ID that was not registered (obsolete, or without the
		/// owner attribute) throws KeyNotFoundException.
		/// </summary>
		public RuntimeResourceOwner this[RuntimeResourceOwnerID index]
		{
			get
			{
				return owners[index];
			}
		}

		/// <summary>
		/// Resolves through the ownership rules; the fallback Other is registered because it
		/// carries the owner attribute and is not marked obsolete.
		/// </summary>
		public RuntimeResourceOwner this[ResourceID derivedResourceID]
		{
			get
			{
				return owners[GetOwnerID(derivedResourceID)];
			}
		}

		public IEnumerable<RuntimeResourceOwner> Owners
		{
			get
			{
				return owners.Values; // these are enumerables so won't map to the writable collection.
			}
		}

		readonly Dictionary<RuntimeResourceOwnerID, RuntimeResourceOwner> owners = new Dictionary<RuntimeResourceOwnerID, RuntimeResourceOwner>();
		/// <summary>
		/// The empty-string extension key holds rules that apply to any extension, and an empty
		/// prefix matches every path because StartsWith("") is true.
		/// </summary>
		readonly MultiMap<string, KeyValuePair<string, RuntimeResourceOwnerID>> extensionMap = new MultiMap<string, KeyValuePair<string, RuntimeResourceOwnerID>>(); // Extension => PathPrefix => OwnerID. First work by extension then path.
		/// <summary>
		/// Set by the constructor when the project path is invalid or reading the XML throws; only
		/// GetOwnerID checks it, so the indexer by owner ID and Owners keep working.
		/// </summary>
		readonly Exception loadException;
		readonly string ownershipDefinitionPath;


		RuntimeResourceOwnerFactory()
		{
			// Add known resource owners.
			foreach(var id in EnumUtil.GetValues<RuntimeResourceOwnerID>().Where(o => o.GetAttribute<ObsoleteAttribute>() == null && o.GetAttribute<RuntimeResourceOwnerAttribute>() != null))
			{
				var attribute = id.GetAttribute<RuntimeResourceOwnerAttribute>();
				AddOwner(new RuntimeResourceOwner(id, attribute.Name, attribute.ShortName));
			}

			// Load ownership configuration.
			if(ProjectPath.IsValid)
			{
				// Kept so the source of the rules can be reported; it is "N/A" when there is no
				// valid project path.
				ownershipDefinitionPath = Path.Combine(ProjectPath.Path, "editorsettings.project.xml");

				try
				{
					var doc = new XmlDocument();

					using(var stream = new FileStream(ownershipDefinitionPath, FileMode.Open, FileAccess.Read))
					{
						doc.Load(stream);
						stream.Close();
					}

					// Expected shape: ResourceOwnership elements with an OwnerID attribute naming
					// an enum member, holding Extension elements (comma-separated Value, optional
					// PathPrefix children) and direct PathPrefix elements. Any failure, such as an
					// OwnerID that is not an enum name, ends up in the catch and disables lookups.
					foreach(var resourceOwnershipNode in doc.SelectNodes("//RuntimeResourceOwners/ResourceOwnership"))
					{
						var ownerID = (RuntimeResourceOwnerID)Enum.Parse(typeof(RuntimeResourceOwnerID), ((XmlNode)resourceOwnershipNode).Attributes["OwnerID"].Value);

						foreach(XmlNode extensionNode in ((XmlNode)resourceOwnershipNode).SelectNodes("Extension"))
						{
							// A Value of "dds, png" yields "dds" and "png" after trimming, and
							// each gets every PathPrefix of this Extension element.
							foreach(var ext in ((XmlNode)extensionNode).Attributes["Value"].Value.Split(new [] { ',' }))
							{
								var trimmedExtension = ext.Trim();
								var pathRuleAdded = false;
								foreach(XmlNode pathPrefix in ((XmlNode)extensionNode).SelectNodes("PathPrefix"))
								{
									AddRule(ownerID, trimmedExtension, pathPrefix.Attributes["Value"].Value);
									pathRuleAdded = true;
								}

								// An extension with no PathPrefix gets an empty prefix, so it
								// claims that extension under any path.
								if(!pathRuleAdded)
								{
									AddRule(ownerID, trimmedExtension, string.Empty);
								}
							}
						}

						// Prefixes outside any Extension element go under the empty extension key,
						// which GetOwnerID only consults after the extension-specific bucket
						// fails.
						foreach(XmlNode pathPrefix in ((XmlNode)resourceOwnershipNode).SelectNodes("PathPrefix"))
						{
							AddRule(ownerID, string.Empty, pathPrefix.Attributes["Value"].Value);
						}
					}

					// sort all buckets by key length descending. This is so more specific paths take priority in collision determination.
					foreach(var prefix in extensionMap.Keys)
					{
						// With prefixes "assembly:/a/" and "assembly:/a/b/" in one bucket, the
						// longer one is tested first, so "assembly:/a/b/x" goes to its owner and
						// not to the shorter rule's owner.
						extensionMap[prefix].Sort(CompareByKeyLengthDescending);
					}
				}
				catch(Exception e)
				{
					loadException = e;
				}
			}
			else
			{
				ownershipDefinitionPath = "N/A";
				loadException = new ApplicationException(string.Format("Project path us not valid for user {0}.", Environment.UserName));
			}
		}

		/// <summary>
		/// Only the extension is lowercased; the prefix keeps its case because matching in
		/// GetOwnerID ignores case.
		/// </summary>
		void AddRule(RuntimeResourceOwnerID ownerID, string extension, string pathPrefix)
		{
			// use lowercase for Extension; silent assumption this is lowercase when doing comparison.
			extensionMap.Add(extension.ToLowerInvariant(), new KeyValuePair<string, RuntimeResourceOwnerID>(pathPrefix, ownerID));
		}

		void AddOwner(RuntimeResourceOwner owner)
		{
			owners.Add(owner.ID, owner);
		}

		/// <summary>
		/// Orders longer keys before shorter ones; keys of equal length compare as 0.
		/// </summary>
		static int CompareByKeyLengthDescending<T>(KeyValuePair<string, T> a, KeyValuePair<string, T> b)
		{
			if(a.Key.Length > b.Key.Length)
			{
				return -1;
			}
			if(a.Key.Length < b.Key.Length)
			{
				return 1;
			}
			return 0;
		}

		RuntimeResourceOwnerID GetOwnerID(ResourceID derivedResourceID)
		{
			if(loadException != null)
			{
				throw new NotSupportedException("Cannot resolve resource ID: Failed to load ownership definitions.", loadException);
			}

			// Callers are expected to pass a derived ID or the empty ID; an empty ID returns Other
			// on the first pass of the loop below.
			G2Debug.Assert(derivedResourceID.IsDerived || derivedResourceID.IsEmpty);

			// find root resource.
			var rootResourceID = derivedResourceID;
			// Follows SourceResourceID until the ID is no longer derived; a derived-of-derived ID
			// takes two steps, and an empty ID at any step yields Other.
			do
			{
				if(rootResourceID.IsEmpty)
				{
					return RuntimeResourceOwnerID.Other;
				}

				rootResourceID = rootResourceID.SourceResourceID;
			}
			while(rootResourceID.IsDerived);

			var rootResourceIDString = rootResourceID.ToString().ToLowerInvariant();

			if(rootResourceIDString.StartsWith("assembly:") && rootResourceIDString[9] != '/')
			{
				rootResourceIDString = "assembly:/" + rootResourceIDString.Substring(9);
			}

			if(rootResourceIDString.StartsWith("assembly://"))
			{
				rootResourceIDString = "assembly:/" + rootResourceIDString.Substring(11);
			}

			// The extension comes from the derived ID, while the prefix is matched against the
			// root's path, so one source file can map to different owners per derived type.
			var neutralExtension = derivedResourceID.PlatformNeutralExtension.ToLowerInvariant();

			foreach(var specificMatchOption in extensionMap[neutralExtension]) // guaranteed longest to shortest prefix.
			{
				if(rootResourceIDString.StartsWith(specificMatchOption.Key, StringComparison.InvariantCultureIgnoreCase))
				{
					return specificMatchOption.Value;
				}
			}

			// Extension-independent rules are tried only when no rule for this extension matched.
			foreach(var fallbackMatchOption in extensionMap[string.Empty]) // guaranteed longest to shortest prefix.
			{
				if(rootResourceIDString.StartsWith(fallbackMatchOption.Key, StringComparison.InvariantCultureIgnoreCase))
				{
					return fallbackMatchOption.Value;
				}
			}

			return RuntimeResourceOwnerID.Other;
		}
	}
}
