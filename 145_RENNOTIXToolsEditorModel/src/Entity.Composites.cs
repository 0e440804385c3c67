using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Type = RENNOTIX.Tools.TypeSystem.DynamicType;

namespace RENNOTIX.Tools.Editor.Model
{
    partial class Entity
    {
        #region Properties API

        public IEnumerable<PropertyInfo> ExposedProperties
        {
            // Each referenced entity's type is taken from its proxy. GetProxy asserts when a
            // referenced entity has no proxy.
            get { return EntityModel.Util.GetExposedPropertyInfos(EntityData, entity => GetProxy(entity).EntityType); }
        }

        public PropertyInfo FindExposedProperty(string name)
        {
            return ExposedProperties.FirstOrDefault(propertyInfo => propertyInfo.Name == name);
        }

        #endregion

        #region Property Alias API

        public void AddPropertyAlias(string aliasName, PropertyReference propertyReference)
        {
            EntityData.AddPropertyAlias(aliasName, propertyReference.PropertyReferenceData);
        }

        public void RemovePropertyAlias(string aliasName, PropertyReference propertyReference)
        {
            EntityData.RemovePropertyAlias(aliasName, propertyReference.PropertyReferenceData);
        }

        public bool HasExposedPropertyAlias(string aliasName, PropertyReference propertyReference)
        {
            return EntityData.HasExposedPropertyAlias(aliasName, propertyReference.PropertyReferenceData);
        }

        /// <returns>true, if the property is exposed from the composite to one of its composites</returns>
        public bool HasExposedPropertyAlias(Entity targetEntity, string targetPropertyName)
        {
            return EntityData.HasExposedPropertyAlias(targetEntity.EntityData, targetPropertyName);
        }

        public IEnumerable<KeyValuePair<string, PropertyReference>> PropertyAliases
        {
            get { return EntityData.PropertyAliases.Select(kv => new KeyValuePair<string, PropertyReference>(kv.Key, Util.Wrap(kv.Value))); }
        }

        public IEnumerable<PropertyReference> GetPropertyAliases(string aliasName)
        {
            return Util.Wrap(EntityData.GetPropertyAliases(aliasName));
        }

        #endregion

        #region Exposed Entities API

        /// <summary>
        /// Finds exposed interfaces which are actually referring to the specified reference.
        /// </summary>
        public IEnumerable<string> GetInterfacesExposedFrom(EntityReference reference)
        {
            // Several interface names can point at the same reference, so more than one name may
            // be returned.
            return EntityData.ExposedInterfaces.Where(entry => entry.Value == reference)
              .Select(entry => entry.Key);
        }

        public IEnumerable<string> ExposedInterfaces
        {
            // These names also count as supported types of this entity, see SupportedTypes.
            get { return EntityData.ExposedInterfaces.Keys; }
        }

        public bool HasExposedInterfaceFromChild(EntityReference reference)
        {
            return EntityData.ExposedInterfaces.Any(entry => entry.Value == reference);
        }

        public EntityReference GetExposedInterfaceEntity(string interfaceName)
        {
            EntityReference result;
            // Returns null instead of throwing when the interface is not exposed.
            return EntityData.ExposedInterfaces.TryGetValue(interfaceName, out result) ? result : null;
        }

        /// <summary>
        /// Exposes a child entity as an interface. If the interface already exists, the existing entity is replaced with the new one.
        /// </summary>
        public void AddExposedInterface(string interfaceName, EntityReference entity)
        {
            EntityData.AddExposedInterface(interfaceName, entity);
        }

        /// <summary>
        /// Remove the exposed interface entity, thus the entity or child of this entity won't be exposed as this interface anymore.
        /// </summary>
        /// <param name="interfaceName">The interface to stop exposing.</param>
        public void RemoveExposedInterface(string interfaceName)
        {
            EntityData.RemoveExposedInterface(interfaceName);
        }

        /// <summary>
        /// Gets a list of all slots exposed by this entity.
        /// </summary>
        public IEnumerable<PinInfo> ExposedInputPins
        {
            get { return EntityData.ExposedInputPins; }
        }

        /// <summary>
        /// Gets a list of all slots exposed by this entity.
        /// </summary>
        public IEnumerable<PinInfo> ExposedOutputPins
        {
            get
            {
                return EntityData.ExposedOutputPins;
            }
        }

        /// <summary>
        /// Finds an exposed input pin with this entity that has the specified name.
        /// </summary>
        /// <param name="name">The name to search.</param>
        public PinInfo? FindExposedInputPin(string name)
        {
            // Returns null when no exposed input pin has the name.
            return EntityData.FindExposedInputPin(name);
        }

        /// <summary>
        /// Finds an exposed output pin with this entity that has the specified name.
        /// </summary>
        /// <param name="name">The name to search.</param>
        public PinInfo? FindExposedOutputPin(string name)
        {
            return EntityData.FindExposedOutputPin(name);
        }

        #endregion
    }
}
