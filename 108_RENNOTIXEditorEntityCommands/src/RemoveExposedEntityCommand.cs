using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using System.Collections.Generic;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// This command removes an exposed <see cref="Entity"/> from a composite <see cref="Entity"/>.
    /// </summary>
    internal sealed class RemoveExposedEntityCommand : Command
    {
        /// <summary>
        /// <see cref="Entity"/> to remove the exposed entity from.
        /// </summary>
        private Entity compositeEntity;

        /// <summary>
        /// Name under which the exposed entity is listed on the composite.
        /// </summary>
        private string exposedName;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="compositeEntity"><see cref="Entity"/> to remove an exposed entity from.</param>
        /// <param name="exposedName">Exposed entity's name to be removed.</param>
        public RemoveExposedEntityCommand(string commandName, Entity compositeEntity, string exposedName) : base(commandName)
        {
            this.compositeEntity = compositeEntity;
            this.exposedName = exposedName;
        }

        /// <summary>
        /// Execute the command that removes an exposed entity from a composite <see cref="Entity"/>.
        /// </summary>
        /// <returns>The inverse command.</returns>
        public override Command Execute()
        {
            // Reference used to find exposings and references to the exposed entity in the
            // parent's data.
            EntityReference exposedEntity = new EntityReference(compositeEntity.ID, exposedName);
            ExposedEntityInfo info = this.compositeEntity.EntityData.GetExposedEntityInfo(exposedName);
            string sUpheldContract = info.UpheldContract;
            string sHelpText = info.HelpText;
            string sDisplayName = info.DisplayName;
            // The current target is captured before it is cleared, so the inverse can reconnect
            // it.
            EntityReference oldReference = this.compositeEntity.GetExposedEntity(exposedName);

            //Remove the references
            this.compositeEntity.EntityData.SetExposedEntity(this.exposedName, new EntityReference());
            EntityData existingEntityData = compositeEntity.EntityData.Parent;
            // The removed exposings and reference changes are returned so the inverse can restore
            // them.
            IEnumerable<string> entityExposings = existingEntityData.RemoveAllEntityExposingsTo(existingEntityData.FindAllEntityExposingsTo(exposedEntity));
            IEnumerable<KeyValuePair<EntityData, string>> entityReferenceChanges = existingEntityData.RemoveAllEntityReferencesTo(exposedEntity);

            //Remove the exposed entity
            this.compositeEntity.EntityData.RemoveExposedEntity(this.exposedName);

            return new AddExposedEntityCommand(CommandName, this.compositeEntity, exposedName, sDisplayName, sUpheldContract, sHelpText, oldReference, entityExposings, entityReferenceChanges);
        }
    }
}
