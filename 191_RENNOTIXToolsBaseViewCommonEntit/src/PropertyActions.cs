/*
 * Static helpers behind the property grid's context actions, mostly in Can/Do pairs that take a
 * property wrapper. Each check walks the wrapper's target entities and stops with false at the
 * first one that fails a constraint. Each action applies changes through CoreEntityCommands, and
 * most wrap all of them in one command bracket (BeginCommand/EndCommand or a
 * CompositeCommandScope) so a multi-entity edit is one command. Editing an exposed property runs a
 * validating dialog loop before any command is opened. Override changes in the active brick ask
 * the document to make itself modifiable first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.Controls.PropertyEditors;
using RENNOTIX.ToolsBase.Controls.PropertyEditors.EditTypes;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.Constraints;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
  public static class PropertyActions
  {
    public static bool CanUnexposeProperty(IEntityPropertyWrapper propertyWrapper)
    {
      // The result is threaded through the loop, so each entity's check gets the previous outcome.
      // With no target entities the method returns true.
      ConstraintResult constraintResult = ConstraintResult.Initialize(null);

      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        constraintResult = PropertyEditorConstraints.CheckUnexposePropertyConstraint(entity, propertyWrapper.Name, constraintResult);

        if(!constraintResult.IsAllowed)
          return false;
      }

      return true;
    }

    public static void UnexposeProperty(IEntityPropertyWrapper propertyWrapper)
    {
      CommandManager.BeginCommand("Remove exposed property alias(es)");

      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        // The parent owns the exposed property, and this entity's property is one of its aliases.
        // Its name keys the alias entry that is removed next, which is identified by entity ID
        // plus property name.
        PropertyInfo exposedProperty = entity.Parent.FindExposedPropertyFromPropertyAlias(entity, propertyWrapper.Name);

        CoreEntityCommands.RemoveExposedPropertyAlias(entity.Parent, exposedProperty.Name, new PropertyReference(entity.ID, propertyWrapper.Name));

        //If there are no more aliases to the exposed property, remove that (most likely last) exposed property to reset UI
        if(!entity.Parent.PropertyAliases.Any(kvp => kvp.Key == exposedProperty.Name))
        {
          // Whether aliases remain is checked after each entity's own removal. For example, with A
          // and B both aliasing the parent's "Speed": after A, B's alias still exists and Speed
          // stays; after B, none remain and Speed is removed.
          CoreEntityCommands.RemoveExposedProperty(entity.Parent, exposedProperty.Name);
        }
      }

      CommandManager.EndCommand();
    }

    public static bool CanExposeProperty(IEntityPropertyWrapper propertyWrapper)
    {
      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        PropertyInfo propertyInfo = entity.GetPropertyInfo(propertyWrapper.Name);
        // The property name serves as both the child property and the exposed name, and the data
        // type comes from the entity's own property info.
        if(!EntityConstraints.CheckExposePropertyConstraint(entity, propertyWrapper.Name, propertyWrapper.Name, propertyInfo.DataTypeID, null).IsAllowed)
          return false;
      }

      return true;
    }

    public static void ExposeProperty(IEntityPropertyWrapper propertyWrapper)
    {
      CommandManager.BeginCommand("Expose property");

      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        PropertyInfo propertyInfo = entity.GetPropertyInfo(propertyWrapper.Name);
        // This repeats the CanExposeProperty check, so callers are expected to have run that check
        // first.
        G2Debug.Assert(EntityConstraints.CheckExposePropertyConstraint(entity, propertyInfo.Name, propertyInfo.Name, propertyInfo.DataTypeID, null).IsAllowed);

        // The display name and help text are carried over, so the exposed entry shows the same
        // label and help as the child property.
        CoreEntityCommands.ExposePropertyOrAddAliasToParent(entity, propertyInfo.Name, propertyInfo.Name, propertyInfo.DisplayName, propertyInfo.HelpText);
      }

      CommandManager.EndCommand();
    }
    
    public static bool CanExposePropertyViaDialog(IEntityPropertyWrapper propertyWrapper)
    {
      ConstraintResult constraintResult;

      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        // Only whether the entity may expose anything on its parent is checked here, not any
        // particular property name.
        constraintResult = EntityConstraints.CheckExposeOnParentConstraint(entity, null);
        if(!constraintResult.IsAllowed)
          return false;
      }

      return true;
    }

    public static bool CanUnexposeChildProperty(IEntityPropertyWrapper propertyWrapper, PropertyReference propertyReference)
    {
      ConstraintResult constraintResult = ConstraintResult.Initialize(null);

      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        constraintResult = PropertyEditorConstraints.CheckUnexposedChildPropertyConstraint(entity, propertyWrapper.Name, propertyReference, constraintResult);

        if (!constraintResult.IsAllowed)
          return false;
      }

      return true;
    }

    public static void UnexposeChildProperty(IEntityPropertyWrapper propertyWrapper, PropertyReference propertyReference)
    {
      CommandManager.BeginCommand("Unexpose child property/properties");

      Entity entity;
      foreach (Entity rootEntity in propertyWrapper.TargetEntities)
      {
        entity = rootEntity;

        // Unlike UnexposeProperty, the alias is removed from the target entity itself, with the
        // wrapper's name as the exposed property and the given reference as the alias.
        CoreEntityCommands.RemoveExposedPropertyAlias(entity, propertyWrapper.Name, propertyReference);
      }

      CommandManager.EndCommand();
    }

    public static bool CanRemoveExposedProperty(IEntityPropertyWrapper propertyWrapper)
    {
      // Remove and Open use the same test: every target entity must hold the name as an exposed
      // property.
      return EntityPropertyGridUtility.AreAllExposedProperties(propertyWrapper.TargetEntities, propertyWrapper.Name);
    }

    public static void RemoveExposedProperty(IEntityPropertyWrapper propertyWrapper)
    {
      CommandManager.BeginCommand("Remove exposed property/properties");

      foreach (Entity entity in propertyWrapper.TargetEntities)
      {
        CoreEntityCommands.RemoveExposedProperty(entity, propertyWrapper.Name);
      }

      CommandManager.EndCommand();
    }

    public static bool CanOpenExposedPropertyProperties(IEntityPropertyWrapper propertyWrapper)
    {
      return EntityPropertyGridUtility.AreAllExposedProperties(propertyWrapper.TargetEntities, propertyWrapper.Name);
    }

    public static void OpenExposedPropertyProperties(IEntityPropertyWrapper propertyWrapper)
    {
      OpenExposedPropertyProperties(propertyWrapper.TargetEntities, propertyWrapper.Name);
    }

    public static void OpenExposedPropertyProperties(IEnumerable<Entity> entities, string propertyName)
    {
      // The dialog shows a single data type and display name for all entities, so the first entity
      // stands in for the rest. First throws on an empty sequence.
      G2Debug.Assert(EntityPropertyGridUtility.PropertiesAgreeOnDataType(entities, propertyName));
      
      Entity firstEntity = entities.First();
      PropertyInfo propertyInfo = firstEntity.GetPropertyInfo(propertyName);

      //Check that the help text agrees
      bool helpTextAgree = EntityPropertyGridUtility.PropertiesAgreeOnHelpText(entities, propertyName);
      // When help texts differ, the field is emptied and disabled, so the dialog cannot overwrite
      // the entities' separate texts with one value.
      string description = helpTextAgree ? propertyInfo.HelpText : "";

      ExposedPropertyEditDialog dialog = new ExposedPropertyEditDialog(propertyName + " Properties");
      dialog.NameField = propertyName;
      dialog.DisplayNameField = propertyInfo.DisplayName;
      dialog.DescriptionFieldEnabled = helpTextAgree;
      if(helpTextAgree)
      {
        dialog.DescriptionField = description;
      }

      // After an error the same dialog is shown again with the user's entries kept, until the
      // input is valid or the dialog is closed another way. Nothing is modified inside this loop.
      while(true)
      {
        DialogResult result = dialog.ShowDialog();
        if(result != DialogResult.OK)
        {
          //Cancel, etc.
          return;
        }

        if(!RENNOTIX.Tools.EntityModel.Util.ValidatePropertyName(dialog.NameField))
        {
          Dialog.ShowError("Unable to create exposed property" + "\n" + "The name is illegal");
          continue;
        }
        else if(dialog.NameField != propertyName && IsPropertyNameInUse(entities, dialog.NameField))
        {
          Dialog.ShowError("Unable to rename property. A property with this name already exists");
          continue;
        }

        //Success
        break;
      }

      CommandManager.BeginCommand("Modify exposed property/properties");

      foreach (Entity entity in entities)
      {
        // Name and display name are shared by all entities. Help text comes from the dialog only
        // when the texts agreed; otherwise each entity keeps its own.
        ExposedPropertyInfo info = new ExposedPropertyInfo(dialog.NameField, dialog.DisplayNameField, helpTextAgree ? dialog.DescriptionField : entity.GetPropertyInfo(propertyName).HelpText);
        CoreEntityCommands.ModifyExposedProperty(entity, propertyName, info);

        //Should never fail
        if(!Validator.ValidateExposedProperty(entity, dialog.NameField))
        {
          //Should not happen
          Dialog.ShowError("Unable to modify exposed property.\n" + "Invalid property settings. This is most likely due to the run-time editable flag");
          // The bracket is closed before Undo, so the undo reverts the whole command, including
          // entities already modified in this loop.
          CommandManager.EndCommand();
          CommandManager.Undo();
          return;
        }
      }

      CommandManager.EndCommand();
    }

    public static void ResetPropertyValue(IEntityPropertyWrapper propertyWrapper)
    {
      using (CompositeCommandScope scope = new CompositeCommandScope("Reset property value(s) to inherited value"))
      {
        foreach (Entity entity in propertyWrapper.TargetEntities)
        {
          // Each entity's value is reset on its own, all inside one composite command.
          CoreEntityCommands.ResetProperty(entity, propertyWrapper.Name);
        }

        scope.Commit();
      }
    }

    public static void SetDefaultPropertyValue(IEntityPropertyWrapper propertyWrapper)
    {
      using (CompositeCommandScope scope = new CompositeCommandScope("Set property value(s) to default value"))
      {
        foreach (Entity entity in propertyWrapper.TargetEntities)
        {
          CoreEntityCommands.SetDefaultPropertyValue(entity, propertyWrapper.Name);
        }

        scope.Commit();
      }
    }
    
    public static void OrthonormalizeMatrix(IEntityPropertyWrapper propertyWrapper)
    {
      using (CompositeCommandScope scope = new CompositeCommandScope("Remove scale and skew from transformation"))
      {
        Matrix43 matrix;
        foreach (Entity entity in propertyWrapper.TargetEntities)
        {
          // The cast requires the property to hold a Matrix43; its Orthonormalized value replaces
          // it, removing scale and skew as the command text says.
          matrix = (Matrix43)entity.GetPropertyValue(propertyWrapper.Name);
          CoreEntityCommands.SetProperty(entity, propertyWrapper.Name, (Object)matrix.Orthonormalized);
        }
        scope.Commit();
      }
    }

    public static void CreatePropertyOverrideInActiveBrick(EntityDocument document, Entity entity, string propertyName)
    {
      // The constraint result is handed to the document, which may show a dialog on error and
      // returns the result to act on. The override is created only if that result still allows it.
      ConstraintResult constraint = PropertyOverrideConstraints.CheckCreateInActiveBrickConstraint(entity, propertyName, null);
      constraint = document.TryEnsureModifiableWithDialogOnError(constraint);
      if(constraint.IsAllowed)
      {
        // The override goes into the active brick of the entity's scene.
        CoreEntityCommands.CreatePropertyOverride(entity.Scene.ActiveBrick, entity, propertyName);
      }
    }

    public static void RemovePropertyOverrideFromActiveBrick(EntityDocument document, Entity entity, string propertyName)
    {
      // Removal checks the change constraint for the active brick, whereas creation checks the
      // create constraint.
      ConstraintResult constraint = PropertyOverrideConstraints.CheckChangeInActiveBrickConstraint(entity, propertyName, null);
      constraint = document.TryEnsureModifiableWithDialogOnError(constraint);
      if(constraint.IsAllowed)
      {
        CoreEntityCommands.RemovePropertyOverride(entity.Scene.ActiveBrick, entity, propertyName);
      }
    }

    //True iff an entity already has a property with the name propertyName
    private static bool IsPropertyNameInUse(IEnumerable<Entity> entities, string propertyName)
    {
      // One entity having the property is enough to count the name as taken.
      return entities.Any( entity => entity.HasPropertyInfo(propertyName) );
    }

    public static void SetEditorType(EntityPropertyWrapper propertyWrapper)
    {
      // All editor-type changes are made by the dialog itself.
      EditorTypeDialog.Show(propertyWrapper);
    }

    public static void ClearEditorType(EntityPropertyWrapper propertyWrapper)
    {
      // Unlike the other actions, this method opens no command bracket of its own. The null
      // resource ID clears the editor type on each target entity.
      foreach(Entity entity in propertyWrapper.TargetEntities)
      {
        CoreEntityCommands.SetPropertyEditorType(entity, propertyWrapper.Name, (ResourceID)null);
      }
    }
  }
}
