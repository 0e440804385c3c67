/*
 * Pairs a parent entity's ID with a resource it includes, as a small value type with public fields
 * set by its constructor.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.EntityModel.ToFromXML
{
    public struct IncludeReference
    {
        public EntityID parentEntityID;
        public ResourceID includeResource;
        public IncludeReference(EntityID parentEntityID, ResourceID includeResource)
        {
            this.parentEntityID = parentEntityID; 
            this.includeResource = includeResource;
        }
    }
}
