/*
 * Adds an exposed property to a composite entity's data. When built with the longer constructor,
 * it then registers property aliases under the new property's name and writes a value. Execute
 * returns a RemoveExposedPropertyCommand keyed by propertyInfo.Name, so undo finds the property by
 * that name.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Editor.EntityCommands
{
    internal sealed class AddExposedPropertyCommand : Command
    {
        private Entity composite;
        private ExposedPropertyInfo propertyInfo;
        /// <summary>
        /// Null when the shorter constructor is used. Each alias is registered under
        /// propertyInfo.Name, so the property has to be added first.
        /// </summary>
        private List<PropertyReference> propertyAliases;
        private object value;

        public AddExposedPropertyCommand(string commandName, Entity composite, ExposedPropertyInfo propertyInfo)
            : base(commandName)
        {
            this.composite = composite;
            this.propertyInfo = propertyInfo;
        }

        public AddExposedPropertyCommand(string commandName, Entity composite, ExposedPropertyInfo propertyInfo, List<PropertyReference> propertyAliases, object value)
            : base(commandName)
        {
            this.composite = composite;
            this.propertyInfo = propertyInfo;
            this.propertyAliases = propertyAliases;
            this.value = value;
        }

        public override Command Execute()
        {
            composite.EntityData.AddExposedProperty(propertyInfo);

            if (propertyAliases != null)
            {
                foreach (var alias in propertyAliases)                
                                    {
                                        composite.EntityData.AddPropertyAlias(propertyInfo.Name, alias.PropertyReferenceData);
                                    }
            }

            // A value is written only when it is non-null, and only after the aliases are in
            // place. With a null value, the property keeps whatever AddExposedProperty gave it.
            if (value != null)
            {
                composite.SetPropertyValue(propertyInfo.Name, value);
            }

            // The undo keeps this command's name.
            return new RemoveExposedPropertyCommand(CommandName, composite, propertyInfo.Name);
        }
    }
}
