/*
 * Records, for each referenced resource, which resources reference it and whether any of those
 * references is install-time, so callers can later ask for every referencer or only the
 * install-time ones. AddResourceReference fills the shared nested dictionary, while both query
 * methods only read it and return new lists, which are empty for a resource never referenced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.PackResourceGraph {
internal sealed class ResourceReferenceMap {

	public void AddResourceReference(
		ResourceID referencingResource,
		ResourceID referencedResource,
		ResourceReference reference)
	{
		Dictionary<ResourceID, Boolean> referencingResources = resourceReferenceMap.GetValueOrAddNew(referencedResource);
		Boolean isInstallTimeReference;
		if (!referencingResources.TryGetValue(referencingResource, out isInstallTimeReference)) {
			isInstallTimeReference = false;
		}

		// OR-ing makes the flag sticky: adding a pair first with an install-time reference and
		// then a non-install-time one leaves it true.
		referencingResources[referencingResource] = isInstallTimeReference || reference.IsInstallTime;
	}

	public List<ResourceID> GetReferencingResources(ResourceID referencedResource) {
		Dictionary<ResourceID, Boolean> referencingResources;
		if (!resourceReferenceMap.TryGetValue(referencedResource, out referencingResources)) {
			return new List<ResourceID>();
		}

		return referencingResources.Keys.ToList();
	}

	public List<ResourceID> GetInstallTimeReferencingResources(ResourceID referencedResource) {
		Dictionary<ResourceID, Boolean> referencingResources;
		if (!resourceReferenceMap.TryGetValue(referencedResource, out referencingResources)) {
			return new List<ResourceID>();
		}

		return referencingResources.Where(entry => (entry.Value == true)).Select(entry => entry.Key).ToList();
	}

	/// <summary>
	/// Outer key is the referenced resource, inner key the referencing one, and the value its
	/// install-time flag.
	/// </summary>
	private readonly Dictionary<ResourceID, Dictionary<ResourceID, Boolean>> resourceReferenceMap
		= new Dictionary<ResourceID, Dictionary<ResourceID, Boolean>>();
}

}
