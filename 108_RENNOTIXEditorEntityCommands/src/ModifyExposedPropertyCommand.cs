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
    /// This command modifies a <see cref="ExposedPropertyInfo"/> on a <see cref="Entity"/>.
    /// </summary>
    internal class ModifyExposedPropertyCommand : Command
    {

        /// <summary>
        /// <see cref="Entity"/> to modify the exposed property from.
        /// </summary>
        private Entity entity;

        /// <summary>
        /// Exposed property name to be removed.
        /// </summary>
        private string propertyName;

        /// <summary>
        /// New exposed property info.
        /// </summary>
        private ExposedPropertyInfo newInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="entity"><see cref="Entity"/> to modify the exposed property on.</param>
        /// <param name="propertyName">Exposed property name to remove.</param>
        /// <param name="propInfo">New exposed property info.</param>
        public ModifyExposedPropertyCommand(string commandName, Entity entity, string propertyName, ExposedPropertyInfo propInfo) : base(commandName)
        {
            this.entity = entity;
            this.newInfo = propInfo;
            this.propertyName = propertyName;
        }

        /// <summary>
        /// Execute the command to modify the exposed property.
        /// </summary>
        /// <returns>The inverse command.</returns>
        public override Command Execute()
        {
            // The info is nullable because the property may not exist; only the assert guards that
            // case.
            ExposedPropertyInfo? opropInfo = entity.EntityData.GetExposedProperty(this.propertyName);
            G2Debug.Assert(opropInfo != null, "Unable to modify exposed property, " + this.propertyName + ". Property not found");
            // A rename must not collide with an existing property; keeping the same name is always
            // allowed.
            G2Debug.Assert(this.propertyName == this.newInfo.Name || !entity.HasPropertyInfo(this.newInfo.Name), "Unable to modify exposed property name from, " + this.propertyName + ", to, " + this.newInfo.Name + ". Property name already exists");
            ExposedPropertyInfo propInfo = opropInfo.Value;

            bool defValue;

            // The value is read under the old name before the property is replaced, and defValue
            // reports whether it is still the default.
            object objValue = entity.GetPropertyValue(this.propertyName, out defValue);

            List<PropertyReference> oldAliases = new List<PropertyReference>(entity.GetPropertyAliases(this.propertyName));
            // This is looked up before the rename, because afterwards the parent alias no longer
            // matches the old name.
            PropertyInfo oldPropInfo = entity.Parent.FindExposedPropertyFromPropertyAlias(entity, this.propertyName);

            //modify the entity data
            int index = entity.EntityData.GetExposedPropertyIndex(this.propertyName);
            entity.EntityData.RemoveExposedProperty(this.propertyName);
            entity.EntityData.InsertExposedProperty(index, this.newInfo);

            //Need to rename property aliases for name change to work with composite file
            foreach (PropertyReference alias in oldAliases)
            {
                entity.EntityData.RemovePropertyAlias(this.propertyName, alias.PropertyReferenceData);
                entity.EntityData.AddPropertyAlias(this.newInfo.Name, alias.PropertyReferenceData);
            }

            // If the parent exposes this property, its alias is repointed to the new name while
            // the parent's own exposed name stays unchanged.
            if (oldPropInfo != null)
            {
                string oldPropName = oldPropInfo.Name;
                PropertyReferenceData oldData = new PropertyReferenceData(entity.ID, this.propertyName);
                PropertyReferenceData newData = new PropertyReferenceData(entity.ID, this.newInfo.Name);
                entity.Parent.EntityData.RemovePropertyAlias(oldPropName, oldData);
                entity.Parent.EntityData.AddPropertyAlias(oldPropName, newData);
            }

            // Only a value that differs from the default is carried over: the old name is reset
            // and the value is set under the new name.
            if (!defValue)
            {
                entity.SetDefaultPropertyValue(this.propertyName);
                entity.SetPropertyValue(this.newInfo.Name, objValue);
            }

            // The inverse renames from the new name back to the original info.
            return new ModifyExposedPropertyCommand(CommandName, entity, this.newInfo.Name, propInfo);
        }
    }
}
