/*
 * Shared declarations for the entity property grid: a read-only state enum, a struct pairing a
 * value with default, overwritten and unknown flags, and delegates for wrapper events and for
 * comparing two entities.
 */
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public enum ReadOnlyState
    {
        NotReadOnly,
        EntityReadOnly,
        PropertyReadOnly,
        PropertyOverwritten
    }

    public struct EntityPropertyValueInfo
    {
        public object value;
        public bool isDefault;
        public bool isOverwritten;
        public bool isUnknown;
    }
    public delegate void PropertyWrapperEventHandler(EntityPropertyWrapper source);
    public delegate bool EntitiesAgreeDelegate(Entity entity1, Entity entity2); 
}
