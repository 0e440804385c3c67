/*
 * Builds a dialog that exposes one signal pin of a single entity under an alias, either on its
 * parent or on each ancestor up to the template root. The isInputPin flag chooses the input or
 * output variant of every pin lookup, exposed-pin list and constraint check.
 * CheckOperationAllowed, FindSimilarEntities and PerformExpose override BaseExposeDialog members
 * and read the current alias text and template-root check box when they are called.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs
{
    public class ExposeSignalPinDialog : BaseExposeDialog
    {
        private readonly string pinName;
        /// <summary>
        /// Set at construction. It selects the input or output side for all lookups, constraint
        /// checks and expose calls.
        /// </summary>
        private readonly bool isInputPin;

        public ExposeSignalPinDialog(Entity entity, bool isInputPin, string pinName)
        {
            this.isInputPin = isInputPin;
            this.pinName = pinName;

            // The pin must exist on the requested side and its info must carry the requested name;
            // both checks are only debug assertions.
            G2Debug.Assert(isInputPin ? entity.HasInputPinInfo(pinName) : entity.HasOutputPinInfo(pinName));
            RENNOTIX.Tools.TypeSystem.PinInfo pinInfo = isInputPin ? entity.GetInputPinInfo(pinName) : entity.GetOutputPinInfo(pinName);
            G2Debug.Assert(pinInfo.Name == pinName);

            Text = "Expose signal pin '" + pinName + "'";
            nameComboBox.Text = pinName;
            displayNameTextBox.Text = pinInfo.DisplayName;
            // There is only one entity, so its help text is used directly, with no agreement
            // check.
            descriptionTextBox.Text = pinInfo.HelpText;

            // fill combo box for name
            IEnumerable<RENNOTIX.Tools.TypeSystem.PinInfo> exposedPins = isInputPin ? entity.Parent.ExposedInputPins : entity.Parent.ExposedOutputPins;
            // Alias candidates are the parent's exposed pins on the same side with a matching
            // DataTypeID.
            foreach (RENNOTIX.Tools.TypeSystem.PinInfo info in exposedPins)
            {
                if (info.DataTypeID == pinInfo.DataTypeID)
                {
                    nameComboBox.Items.Add(info.Name);
                }
            }

            // The template-root option is enabled only when the entity's scene storage is a
            // template.
            exposeToTemplateRootCheckBox.Enabled = entity.Scene.StorageManager.IsTemplate;
            // The single entity is wrapped in an array to fit the sequence parameter.
            AddAffectedEntities(new [] { entity }, true);
        }

        #region Implementation of BaseExposeDialog

        protected override ConstraintResult CheckOperationAllowed(Entity entity)
        {
            // Pin info is looked up on each checked entity, so the data type comes from that
            // entity.
            RENNOTIX.Tools.TypeSystem.PinInfo pinInfo = isInputPin ? entity.GetInputPinInfo(pinName) : entity.GetOutputPinInfo(pinName);

            if (exposeToTemplateRootCheckBox.Checked)
            {
                return EntityConstraints.CheckExposeSignalPinToTemplateRootConstraint(entity, pinName, nameComboBox.Text, isInputPin, pinInfo.DataTypeID, null);
            }
            return EntityConstraints.CheckExposeSignalPinConstraint(entity, pinName, nameComboBox.Text, isInputPin, pinInfo.DataTypeID, null);
        }

        protected override IEnumerable<Entity> FindSimilarEntities(IEnumerable<Entity> selectedEntities)
        {

            // Searches only the children of the scene's top-level children; First() throws on an
            // empty selection.
            IEnumerable<Entity> allChildren = from c in selectedEntities.First().Scene.Children
                                              from child in c.Children
                                              select child;

            // Keeps entities that have the pin on the same side and are not already selected; the
            // deferred query is evaluated anew on each enumeration.
            IEnumerable<Entity> selection = from child in allChildren
                                            where ((isInputPin ? child.HasInputPinInfo(pinName) : child.HasOutputPinInfo(pinName)) &&
                                                  !selectedEntities.Contains(child))
                                            select child;

            return selection;
        }

        protected override void PerformExpose(IEnumerable<Entity> targetEntities)
        {
            // Read once, so all targets share the same alias, display name and help text.
            string aliasName = nameComboBox.Text;
            string displayName = displayNameTextBox.Text;
            string helpText = descriptionTextBox.Text;

            if (exposeToTemplateRootCheckBox.Checked)
            {
                CommandManager.BeginCommand("Expose signal pin(s) to template root");

                foreach (Entity entity in targetEntities)
                {
                    // expose pin on entity itself
                    Entity currentEntity = entity;
                    // Climbs to the template root. Example: pin Trigger on E, parent P, template
                    // root R, alias Start: E is called with Trigger, P is called with Start, and
                    // the loop stops at R; a target that is itself a root gets no call.
                    while (!currentEntity.IsTemplateRoot)
                    {
                        bool isFirstIteration = (currentEntity == entity);
                        // Levels above the starting entity pass aliasName as the pin name.
                        string currentPinName = isFirstIteration ? pinName : aliasName;

                        CoreEntityCommands.ExposePinOrAddConnectionToParent(currentEntity, currentPinName, isInputPin, aliasName, displayName, helpText);

                        currentEntity = currentEntity.Parent;
                    }
                }

                CommandManager.EndCommand();
            }
            else
            {
                // Without the check box, each target gets one call with the original pin name, and
                // no ancestors are visited.
                CommandManager.BeginCommand("Expose signal pin(s)");

                foreach (Entity entity in targetEntities)
                {
                    // expose pin on entity itself
                    CoreEntityCommands.ExposePinOrAddConnectionToParent(entity, pinName, isInputPin, aliasName, displayName, helpText);
                }

                CommandManager.EndCommand();
            }
        }

        #endregion
    }
}
