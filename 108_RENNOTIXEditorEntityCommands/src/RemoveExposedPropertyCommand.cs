using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;
using RENNOTIX.Tools.Base;
using System.Collections.Generic;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// This command removes a <see cref="PropertyInfo"/> on a <see cref="Entity"/>.
    /// </summary>
    internal sealed class RemoveExposedPropertyCommand : Command
    {
        /// <summary>
        /// <see cref="Entity"/> to remove the exposed property from.
        /// </summary>
        private Entity composite;

        /// <summary>
        /// Exposed property name to be removed.
        /// </summary>
        private string propertyName;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="composite"><see cref="Entity"/> to remove the exposed property from.</param>
        /// <param name="propertyName">Exposed property name to remove.</param>
        public RemoveExposedPropertyCommand(string commandName, Entity composite, string propertyName) : base(commandName)
        {
            this.composite = composite;
            this.propertyName = propertyName;
        }

        /// <summary>
        /// Execute the command to remove the exposed property.
        /// </summary>
        /// <returns>The inverse command.</returns>
        public override Command Execute()
        {
            ExposedPropertyInfo? propInfo = composite.EntityData.GetExposedProperty(this.propertyName);
            G2Debug.Assert(propInfo != null, "Unable to modify exposed property, " + this.propertyName + ". Property not found");
            bool defValue;
            // The value is captured before being reset so undo can restore a non-default value.
            object objValue = composite.GetPropertyValue(this.propertyName, out defValue);
            composite.SetDefaultPropertyValue(this.propertyName);

            // The aliases are copied into a list before removal, since removing them while
            // enumerating the live collection would change it.
            List<PropertyReference> aliases = new List<PropertyReference>(composite.GetPropertyAliases(this.propertyName));

            // Remove Exposed property aliases
            foreach (PropertyReference alias in aliases)
            {
                composite.EntityData.RemovePropertyAlias(this.propertyName, alias.PropertyReferenceData);
            }

            //Finally remove exposed property
            composite.EntityData.RemoveExposedProperty(this.propertyName);

            // Null is passed when the value was the default, so the inverse restores only a value
            // that was set.
            return new AddExposedPropertyCommand(CommandName, this.composite, propInfo.Value, aliases, (defValue ? null : objValue));
        }
    }
}
