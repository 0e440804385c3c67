/*
 * Adds a named exposed-entity slot to a composite entity's data. When built with restore data, it
 * then re-links what should point through that slot: first the child entity the slot refers to,
 * then the parent's exposings, then the property values that reference it. The slot is always
 * added first, because every later step refers to it by sExposedName. Execute returns a
 * RemoveExposedEntityCommand for the same composite and slot name as its undo.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// Adds an exposed entity to a compositeEntity.
    /// Undo: Removes exposed entity.
    /// </summary>
    internal sealed class AddExposedEntityCommand : Command
    {
        private Entity compositeEntity;
        private string sExposedName;
        private string sDisplayName;
        private string sUpheldContract;
        private string sHelpText;
        /// <summary>
        /// Child entity ID and the exposed entity name the slot should point at. A null reference
        /// or one whose IsNull is true means the slot is left without a target.
        /// </summary>
        private EntityReference restoreChildExposing;
        /// <summary>
        /// Names of exposed entities on the composite's parent, each to be pointed at this slot.
        /// Null means none.
        /// </summary>
        private IEnumerable<string> restoreParentExposings;
        /// <summary>
        /// Pairs of entity data and property name. Each property is given a reference to this slot.
        /// </summary>
        private IEnumerable<KeyValuePair<EntityData, string>> restoreEntityReferences;

        public AddExposedEntityCommand(string commandName, Entity compositeEntity,
                                       string sExposedName, string sDisplayName, string sUpheldContract, string sHelpText)
            : base(commandName)
        {
            this.compositeEntity = compositeEntity;
            this.sExposedName = sExposedName;
            this.sDisplayName = sDisplayName;
            this.sUpheldContract = sUpheldContract;
            this.sHelpText = sHelpText;
        }

        public AddExposedEntityCommand(string commandName, Entity compositeEntity,
                                       string sExposedName, string sDisplayName, string sUpheldContract, string sHelpText,
                                       EntityReference restoreChildExposing, IEnumerable<string> restoreParentExposings,
                                       IEnumerable<KeyValuePair<EntityData,string> > restoreEntityReferences)
            : base(commandName)
        {
            this.compositeEntity = compositeEntity;
            this.sExposedName = sExposedName;
            this.sDisplayName = sDisplayName;
            this.sUpheldContract = sUpheldContract;
            this.sHelpText = sHelpText;

            this.restoreChildExposing = restoreChildExposing;
            this.restoreParentExposings = restoreParentExposings;            
            this.restoreEntityReferences = restoreEntityReferences;
        }

        /// <summary>
        /// The steps run in a fixed order: the slot is created first, then the three optional
        /// restore sets are applied if they are non-null. All of them use sExposedName, so they
        /// depend on the slot already existing.
        /// </summary>
        public override Command Execute()
        {
            compositeEntity.EntityData.AddExposedEntity(sExposedName, sDisplayName, sUpheldContract, sHelpText);

            if (restoreChildExposing != null &&
                !restoreChildExposing.IsNull)
            {
                // The child is looked up in the composite's scene by its stored ID, and the
                // reference is then rebuilt from the found entity's ID. The child must exist in
                // the scene, since its ID is read without a null check.
                Entity child = compositeEntity.Scene.FindEntity(restoreChildExposing.entityID);
                compositeEntity.EntityData.SetExposedEntity(sExposedName, new EntityReference(child.ID, restoreChildExposing.exposedEntity));
            }

            if (restoreParentExposings != null)
            {
                foreach (string parentExposing in restoreParentExposings)
                {
                    // Each listed parent exposing is set to (composite ID, sExposedName). A
                    // non-null list therefore requires the composite to have a Parent.
                    compositeEntity.Parent.EntityData.SetExposedEntity(parentExposing, new EntityReference(compositeEntity.ID, sExposedName));
                }
            }

            if (restoreEntityReferences != null)
            {
                foreach (KeyValuePair<EntityData, string> restore in restoreEntityReferences)                
                                {
                                    // Each pair's Key is the entity data to change and its Value
                                    // is the property name. The reference uses
                                    // compositeEntity.EntityData.ID, where the parent step uses
                                    // compositeEntity.ID.
                                    restore.Key.SetPropertyValue(restore.Value, new EntityReference(compositeEntity.EntityData.ID, sExposedName));
                                }
            }

            // The undo keeps this command's name and removes the slot by name.
            return new RemoveExposedEntityCommand(CommandName, compositeEntity, sExposedName);
        }
    }
}
