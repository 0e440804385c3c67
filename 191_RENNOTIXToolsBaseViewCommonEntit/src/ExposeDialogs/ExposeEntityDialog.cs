/*
 * Lets the user expose an entity as a named pin on its parent, either as a new exposure or by
 * editing an existing one identified by its pin name. The constructor fills the form from the
 * entity or from its existing exposed info. CheckOperationAllowed and PerformExpose override base
 * hooks and read the same form fields, so both use the current name and template-root checkbox.
 * Exposing adds the name to each parent and links it back to the child, grouped in one command.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs {
	
  /// <summary>
  /// This class defines a dialog, which can be used to expose entities.
  /// </summary>
	public class ExposeEntityDialog : BaseExposeDialog {

    #region Constructors

    public ExposeEntityDialog(Entity entity, string pinName) {
      this.pinName = pinName;

      contractLabel.Visible = true;
      contractComboBox.Visible = true;

      // Get contracts
      var contracts = new List<string>(EntityContracts.GetKnownContracts());
      contracts.Sort();
      contractComboBox.DataSource = contracts;

      findSimilarButton.Enabled = false;
      toolTip.SetToolTip(findSimilarButton, "Find Similar is not supported for expose entity for now");

      // An empty pin name means a new exposure, so the fields default to the entity name and the
      // "Entity" contract; otherwise the existing exposed info is loaded and must be keyed by that
      // name.
      if (pinName.IsEmpty()) {
        nameComboBox.Text = entity.Name;
        displayNameTextBox.Text = entity.Name;
        descriptionTextBox.Text = "";
        contractComboBox.SelectedItem = "Entity";
        Text = "Expose entity '" + entity.Name + "'";
      }
      else {
        G2Debug.Assert(entity.HasExposedEntityInfo(pinName));

        var info = entity.GetExposedEntityInfo(pinName);
        G2Debug.Assert(info.Name == pinName);

        nameComboBox.Text = pinName;
        displayNameTextBox.Text = info.DisplayName;
        descriptionTextBox.Text = info.HelpText;
        contractComboBox.SelectedItem = info.UpheldContract;
        Text = "Expose entity '" + this.pinName + "'";
      }

      // Exposing up to the template root is offered only when the scene is stored as a template.
      exposeToTemplateRootCheckBox.Enabled = entity.Scene.StorageManager.IsTemplate;

      AddAffectedEntities(new []{entity}, true);
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// The constraint checked depends on the checkbox, and both variants test the name currently
    /// typed.
    /// </summary>
    protected override ConstraintResult CheckOperationAllowed(Entity entity) {
      return exposeToTemplateRootCheckBox.Checked
               ? EntityConstraints.CheckExposeEntityToTemplateRootConstraint(entity, nameComboBox.Text)
               : EntityConstraints.CheckExposeEntityConstraint(entity, nameComboBox.Text);
    }

    protected override void PerformExpose(IEnumerable<Entity> targetEntities) {
      var exposedName = nameComboBox.Text;
      var displayName = displayNameTextBox.Text;
      var helpText = descriptionTextBox.Text;
      var contract = contractComboBox.SelectedItem as string;

      if (exposeToTemplateRootCheckBox.Checked) {
        CommandManager.BeginCommand("Expose signal pin(s) to template root");

        foreach (var targetEntity in targetEntities) {
          // Walks from the target up through its ancestors, stopping once the current entity is
          // the template root, and exposes each level to its parent.
          for (var temp = targetEntity; !temp.IsTemplateRoot; temp = temp.Parent) {
            // Only the first hop refers to the original pin name; higher hops refer to the name
            // just exposed below. For E under P under root R: P gets exposedName pointing at E's
            // pinName, then R gets exposedName pointing at P's exposedName.
            var existingExposedName = ReferenceEquals(temp, targetEntity) ? pinName : exposedName;
            ExposeEntityToParent(temp, existingExposedName, exposedName, displayName, contract, helpText);
          }
        }

        CommandManager.EndCommand();
      }
      else {
        CommandManager.BeginCommand("Expose signal pin(s)");
        foreach (var targetEntity in targetEntities) {
          ExposeEntityToParent(targetEntity, pinName, exposedName, displayName, contract, helpText);
        }
        CommandManager.EndCommand();
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// First declares the exposed name on the parent, then points it at the child's ID and the
    /// child-side name.
    /// </summary>
    private static void ExposeEntityToParent(Entity entity, string existingExposedName, string exposedName, string displayName, string contract, string helpText) {
      CoreEntityCommands.AddExposedEntity(entity.Parent, exposedName, displayName, contract, helpText);
      CoreEntityCommands.SetExposedEntity(entity.Parent, exposedName, new EntityReference(entity.ID, existingExposedName));
    }
    #endregion

    #region Members

    /// <summary>
    /// Name of the exposure being edited, empty for a new one; it is passed as the child-side name
    /// of the first link.
    /// </summary>
    private readonly string pinName;
    #endregion
  }
}
