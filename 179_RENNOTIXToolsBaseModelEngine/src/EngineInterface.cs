/*
 * Immutable carriers for engine notifications: event data for a newly created entity, a pairing of
 * an entity reference with a display name, and event data for a changed entity property. Each type
 * only stores what its constructor receives and checks none of it.
 */
using System;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;

#pragma warning disable 108

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public class EntityCreatedEventArgs
    {
        /// <summary>
        /// Only code in this assembly can create this, and the private setters keep each value
        /// fixed once the constructor has run.
        /// </summary>
        internal EntityCreatedEventArgs(EntityReference newEntity, EntityReference logicalParent, string resourceId, string debugName)
        {
            NewEntity = newEntity;
            LogicalParent = logicalParent;
            ResourceId = resourceId;
            DebugName = debugName;
        }

        public EntityReference NewEntity { get; private set; }
        public EntityReference LogicalParent { get; private set; }
        public string ResourceId { get; private set; }
        public string DebugName { get; private set; }
    }


    public class EntityInfo
    {
        /// <summary>
        /// Both fields are set once in the constructor and never checked, so either may be null.
        /// </summary>
        public readonly EntityReference EntityReference;
        public readonly string Name;

        public EntityInfo(EntityReference entityReference, string name)
        {
            EntityReference = entityReference;
            Name = name;
        }

        /// <summary>
        /// Returns only the name, so any text shown for an EntityInfo leaves out the reference, and
        /// a null name gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class EntityPropertyChangedEventArgs : EventArgs
    {
        private readonly EntityReference entity;
        private readonly string propertyName;
        private readonly object value;

        /// <summary>
        /// The value is kept as a plain object, so readers must cast it to the property's own type.
        /// </summary>
        internal EntityPropertyChangedEventArgs(EntityReference entity, string propertyName, object value)
        {
            this.entity = entity;
            this.propertyName = propertyName;
            this.value = value;
        }

        public EntityReference Entity { get { return entity; } }

        public string PropertyName { get { return propertyName; } }

        public object Value { get { return value; } }
    }
}
