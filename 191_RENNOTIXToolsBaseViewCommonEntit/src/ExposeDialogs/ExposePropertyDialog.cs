/*
 * Builds a dialog that exposes one named property of one or more entities under an alias, either
 * on their parent or on every ancestor up to the template root. The constructor fills in the name,
 * display name and description from the first entity. It offers the parent's exposed properties of
 * the same data type as alias candidates. CheckOperationAllowed, FindSimilarEntities and
 * PerformExpose override BaseExposeDialog members. All three read the name combo box and
 * template-root check box at call time, so their results follow whatever the user has entered by
 * then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs
{
    public class ExposePropertyDialog : BaseExposeDialog
    {
        /// <summary>
        /// The property's name on the affected entities. It stays fixed while the alias in the name
        /// combo box can still be edited.
        /// </summary>
        private readonly string propertyName;

        #region Constructors

        public ExposePropertyDialog(IEnumerable<Entity> entities, string propertyName)
        {
            // Materialized once, so that the assertions, First() and AddAffectedEntities all see
            // the same sequence without enumerating the input again.
            List<Entity> entityList = entities.ToList();
            // These checks are only debug assertions; with an empty list, First() below throws
            // InvalidOperationException.
            G2Debug.Assert(EntityPropertyGridUtility.PropertiesAgreeOnDataType(entityList, propertyName));
            G2Debug.Assert(!EnumerableUtil.IsEmpty(entityList));

            this.propertyName = propertyName;

            Text = "Expose property '" + propertyName + "'";

            // The first entity represents all of them: its property info supplies the display name
            // and data type, and its parent and scene drive the alias list and the template check
            // box.
            Entity firstEntity = entityList.First();
            RENNOTIX.Tools.TypeSystem.PropertyInfo propertyInfo = firstEntity.GetPropertyInfo(propertyName);

            bool propertiesAgreeOnHelpText = EntityPropertyGridUtility.PropertiesAgreeOnHelpText(entityList, propertyName);
            // The description is shown only when every entity agrees on the help text; for
            // example, two entities with different help texts give an empty description.
            string description = propertiesAgreeOnHelpText ? propertyInfo.HelpText : "";
            
            nameComboBox.Text = propertyName;
            displayNameTextBox.Text = propertyInfo.DisplayName;
            descriptionTextBox.Text = description;
            
            // fill combo box for name
            IEnumerable<RENNOTIX.Tools.TypeSystem.PropertyInfo> parentExposedProperties = firstEntity.Parent.ExposedProperties;
            // Only exposed properties of the parent whose DataTypeID equals this property's are
            // offered, though the combo box text can still be typed freely.
            foreach (RENNOTIX.Tools.TypeSystem.PropertyInfo info in parentExposedProperties)
            {
                if (info.DataTypeID == propertyInfo.DataTypeID)
                {
                    nameComboBox.Items.Add(info.Name);
                }
            }


            // The template-root option is enabled only when the first entity's scene storage is a
            // template.
            exposeToTemplateRootCheckBox.Enabled = firstEntity.Scene.StorageManager.IsTemplate;

            AddAffectedEntities(entityList, true);
        }

        #endregion
        
        #region Implementation of BaseExposeDialog

        protected override ConstraintResult CheckOperationAllowed(Entity entity)
        {
            // Looked up per entity, so the data type passed to the constraint comes from the
            // entity being checked rather than from the first entity.
            RENNOTIX.Tools.TypeSystem.PropertyInfo propertyInfo = entity.GetPropertyInfo(propertyName);

            if (exposeToTemplateRootCheckBox.Checked)
            {
                return EntityConstraints.CheckExposePropertyOnTemplateRootConstraint(entity, propertyName, nameComboBox.Text, propertyInfo.DataTypeID, null);
            }
            return EntityConstraints.CheckExposePropertyConstraint(entity, propertyName, nameComboBox.Text, propertyInfo.DataTypeID, null);
        }

        protected override void PerformExpose(IEnumerable<Entity> targetEntities)
        {
            // Read once before the loops, so every target gets the same alias, display name and
            // help text.
            String aliasName = nameComboBox.Text;
            String displayName = displayNameTextBox.Text;
            String helpText = descriptionTextBox.Text;

            if (exposeToTemplateRootCheckBox.Checked)
            {
                CommandManager.BeginCommand("Expose property/properties to template root");

                foreach (Entity entity in targetEntities)
                {
                    // expose property on entity itself
                    Entity currentEntity = entity;
                    // Walks up from each target until it reaches a template root; a target that is
                    // itself a template root gets no call. Example: entity E with property Speed,
                    // parent P, template root R, alias MaxSpeed: E is called with Speed, P is
                    // called with MaxSpeed, and the loop stops at R.
                    while (!currentEntity.IsTemplateRoot)
                    {
                        bool isFirstIteration = (currentEntity == entity);
                        // Only the starting entity uses the original property name; every higher
                        // level passes aliasName as the property name.
                        String currentPropertyName = isFirstIteration ? propertyName: aliasName;

                        CoreEntityCommands.ExposePropertyOrAddAliasToParent(currentEntity, currentPropertyName, aliasName, displayName, helpText);

                        currentEntity = currentEntity.Parent;
                    }
                }

                CommandManager.EndCommand();
            }
            else
            {
                // Without the check box, each target gets exactly one call with the original
                // property name, and no ancestors are visited.
                CommandManager.BeginCommand("Expose property/properties");

                foreach (Entity entity in targetEntities)
                {
                    // expose property on entity itself
                    CoreEntityCommands.ExposePropertyOrAddAliasToParent(entity, propertyName, aliasName, displayName, helpText);
                }

                CommandManager.EndCommand();
            }
        }

        protected override IEnumerable<Entity> FindSimilarEntities(IEnumerable<Entity> selectedEntities)
        {
            // Takes only the children of the scene's top-level children, so candidates are limited
            // to that depth; First() throws on an empty selection.
            IEnumerable<Entity> allChildren = from c in selectedEntities.First().Scene.Children
                                                 from child in c.Children
                                                 select child;

            // Keeps candidates that have the property and are not already selected. The query is
            // deferred, so it runs again, against the current collections, each time the result is
            // enumerated.
            IEnumerable<Entity> selection = from child in allChildren
                                                        where child.HasPropertyInfo(propertyName) &&
                                                              !selectedEntities.Contains(child)
                                                        select child;
            

            return selection;
        }
        #endregion
    }
}
