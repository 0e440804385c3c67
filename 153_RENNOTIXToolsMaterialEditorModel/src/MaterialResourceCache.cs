/*
 * Loads material common definitions and material instances by name on first request and keeps them
 * in sorted dictionaries keyed by that name. Later requests with the same name return the stored
 * object without going back to the resource database. Resource IDs are built from the name under
 * the assembly root.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	/// <summary>
	/// Shared storage of materialclass resources
	/// </summary>
	public class MaterialResourceCache
	{
		private SortedDictionary<string, MaterialClass> m_ClassCache;
		private SortedDictionary<string, MaterialCommonDefinitions> m_DefinitionsCache;
		private SortedDictionary<string, MaterialInstance> m_InstanceCache;

		public MaterialResourceCache()
		{
			m_ClassCache = new SortedDictionary<string, MaterialClass>();
			m_DefinitionsCache = new SortedDictionary<string, MaterialCommonDefinitions>();
			m_InstanceCache = new SortedDictionary<string, MaterialInstance>();
		}

		/// <summary>
		/// For a class name "foo" this yields the ID "assembly:/foo.materialclass", and the mc and
		/// mcd IDs below are derived from it.
		/// </summary>
		static G2Utility.ResourceID GetMaterialclassResourceID(string className)
		{
			return new G2Utility.ResourceID("assembly:/" + className + ".materialclass");
		}

		static G2Utility.ResourceID GetMCResourceID(string className)
		{
			return GetMaterialclassResourceID(className).CreateDerivedResourceID("mc");
		}

		static G2Utility.ResourceID GetMCDResourceID(string className)
		{
			return GetMaterialclassResourceID(className).CreateDerivedResourceID("mcd");
		}

		public MaterialCommonDefinitions GetCommonDefinitions(string mcdname)
		{
			if (!m_DefinitionsCache.ContainsKey(mcdname))
			{
				G2Utility.ResourceID mcdresourceid = GetMCDResourceID(mcdname);
				Resource.LoadResourceResult loadresourceresult;
				G2Utility.Singleton<Resource.ResourceDatabase>.Instance.LoadResource(mcdresourceid, out loadresourceresult);
				// A failed load returns null and stores nothing, so a later call with the same
				// name tries the load again.
				if (!loadresourceresult.Succeded)
				{
					return null;
				}
				MaterialCommonDefinitions mcd = new MaterialCommonDefinitions(loadresourceresult.filePath);
				m_DefinitionsCache.Add(mcdname, mcd);
			}

			return m_DefinitionsCache[mcdname];
		}

		public MaterialInstance GetInstance(string instancename)
		{
			if (!m_InstanceCache.ContainsKey(instancename))
			{
				G2Utility.ResourceID instanceresourceid = new G2Utility.ResourceID("assembly:/" + instancename + ".mi");
				// Whatever Load returns is stored without a check and is returned for this name
				// from then on.
				m_InstanceCache.Add(instancename, MaterialInstance.Load(instanceresourceid));
			}

			return m_InstanceCache[instancename];
		}
	}
}
