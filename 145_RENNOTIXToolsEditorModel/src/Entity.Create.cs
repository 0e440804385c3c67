/*
 * Exposed-entity accessors that forward to EntityData. ExposedEntities hands out EntityData's own
 * dictionary, so writes through it change the data directly.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using EntityData = RENNOTIX.Tools.EntityModel.EntityData;

namespace RENNOTIX.Tools.Editor.Model
{
    partial class Entity
    {
        /// <summary>
        /// Returns the dictionary object itself, not a copy.
        /// </summary>
        public Dictionary<string, EntityReference> ExposedEntities
        {
            get { return EntityData.ExposedEntities; }
        }

        /// <summary>
        /// Get a exposed entity.
        /// </summary>
        public EntityReference GetExposedEntity(string exposedName)
        {
            return EntityData.GetExposedEntity(exposedName);
        }

        /// <summary>
        /// Set a exposed entity.
        /// </summary>
        public void SetExposedEntity(string exposedName, EntityReference value)
        {
            EntityData.SetExposedEntity(exposedName, value);
        }
    }
}
