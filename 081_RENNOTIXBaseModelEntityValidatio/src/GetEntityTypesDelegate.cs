/*
 * Signature of the batch loader that TypeAccess calls to fetch entity types, with per-id error
 * messages returned alongside.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using System.Collections.Generic;

namespace RENNOTIX.Base.Model.EntityValidation
{
	public delegate Dictionary<ResourceID, EntityType> GetEntityTypesDelegate(Set<ResourceID> typeResourceIDs, out Dictionary<ResourceID, string> errorMessages);
}
