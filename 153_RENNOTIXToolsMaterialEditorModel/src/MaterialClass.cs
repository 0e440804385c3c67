/*
 * Loads a material class description from the resource database and pairs it with the shared
 * common definitions it refers to. LoadFromFile turns a short name into a resource ID, and
 * LoadFromResource resolves the derived resource, parses its XML, collects attribute names and
 * then fetches the definitions file. The file is read from the Class root's DefinitionFile
 * attribute, or is "common" when that is absent or empty. Once built, the object is only read
 * through its properties, except that Attributes and MaterialCommonDefinitions can be replaced by
 * callers.
 */
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	using G2Utility = RENNOTIX.Tools.G2Utility;
	using Base = RENNOTIX.Tools.Base;
	using Resource = RENNOTIX.Tools.Resource;
	using Trace = RENNOTIX.Tools.Trace;

	using RENNOTIX.Tools.G2Utility;

	public class MaterialClass
	{

		/// <summary>
		/// Attribute names in the order they appear in the class file; duplicates are kept as they
		/// are.
		/// </summary>
		private List<string> attributes;
		private string materialCommonDefinitionsFilename;
		/// <summary>
		/// Stays null until LoadFromResource fills it in; a bare constructed instance has no
		/// definitions.
		/// </summary>
		private MaterialCommonDefinitions materialCommonDefinitions;
		private G2Utility.ResourceID resourceID;

		public MaterialClass()
		{
			attributes = new List<string>();
			materialCommonDefinitions = null;
		}

		/// <summary>
		/// Builds the ID from a fixed prefix and suffix, for example "foo" becomes
		/// "assembly:/foo.materialclass", then hands off to LoadFromResource with the same cache.
		/// </summary>
		public static MaterialClass LoadFromFile(string shortFileName, MaterialResourceCache cache)
		{
			G2Utility.ResourceID resID = new G2Utility.ResourceID("assembly:/" + shortFileName + ".materialclass");
			return LoadFromResource( resID, cache );
		}

		/// <summary>
		/// Returns null when the resource database cannot load the derived resource or the XML is
		/// malformed; other exceptions, such as a missing file, propagate. A null cache is allowed.
		/// </summary>
		public static MaterialClass LoadFromResource(G2Utility.ResourceID resourceID, MaterialResourceCache cache)
		{
			MaterialClass ret = new MaterialClass();
			ret.resourceID = resourceID;

			XmlDocument doc = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the file are not fetched
			// while loading.
			doc.XmlResolver = null;

			Resource.LoadResourceResult loadResResult;
			var rdb = Singleton<Resource.ResourceDatabase>.Instance;
			// The XML is read from the derived "mc" resource's reported file path, not from
			// resourceID itself.
			rdb.LoadResource( resourceID.CreateDerivedResourceID( "mc" ), out loadResResult );
			if( !loadResResult.Succeded )
			{
				return null;
			}

			try
			{
				doc.Load(loadResResult.filePath);
			}
			catch (XmlException)
			{
				return null;
			}

			// Read the list of attributes
			XmlNode attrList = doc.SelectSingleNode("/Class/Attributes");
			if (attrList != null)
			{
                // The reader walks the whole subtree, including the Attributes node itself, so any
                // start element at any depth with a Name attribute is collected.
                XmlNodeReader reader = new XmlNodeReader(attrList);
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        string attributeName = reader.GetAttribute("Name");
                        if (attributeName != null)
                        {
                            ret.Attributes.Add(attributeName);
                        }
                    }
                }
            }

			// Without a caller cache a new one is made per call, so definitions are not shared
			// between separate loads.
			MaterialResourceCache selectedCache;
			if (cache != null)
			{
				selectedCache = cache;
			}
			else
			{
				selectedCache = new MaterialResourceCache();
			}
			
			// Selects the root Class element; this step assumes the document has one.
			XmlNode classNode = doc.SelectSingleNode( "Class" );
			XmlAttribute definitionFileAttr = classNode.Attributes["DefinitionFile"];
			ret.materialCommonDefinitionsFilename = definitionFileAttr != null ? definitionFileAttr.Value : null;
			if (ret.materialCommonDefinitionsFilename == null || ret.materialCommonDefinitionsFilename.Length == 0)
			{
				ret.materialCommonDefinitionsFilename = "common";
			}
			ret.materialCommonDefinitions = selectedCache.GetCommonDefinitions(ret.materialCommonDefinitionsFilename);
			return ret;
		}

		public G2Utility.ResourceID ResourceID
		{
			get { return resourceID; }
		}

		public List<string> Attributes
		{
			get
			{
				return attributes;
			}
			set
			{
				attributes = value;
			}
		}

		public MaterialCommonDefinitions MaterialCommonDefinitions
		{
			get
			{
				return materialCommonDefinitions;
			}
			set
			{
				materialCommonDefinitions = value;
			}
		}

		public string MaterialCommonDefinitionsFilename
		{
			get
			{
				return materialCommonDefinitionsFilename;
			}
		}
	}
}
