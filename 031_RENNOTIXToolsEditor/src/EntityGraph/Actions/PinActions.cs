/*
 * Graph-view actions on an entity's pins, dispatched by pin placement. Bottom pins go to
 * properties, top pins to exposed entities, and left or right pins to signal pins, whose direction
 * comes from GraphBinder. Each public action pairs a Can* check with a method that switches on the
 * same placement and calls a private helper or opens a dialog. The helpers that change the entity
 * directly first run a constraint check through VerifyResult. VerifyResult shows a failing
 * constraint's error, then asks the document to become modifiable. The edit helpers reshow a
 * UniversalPinPropertiesWindow until the user cancels or the entered name gets past the check.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs;
using RENNOTIX.Tools.Editor.EntityGraph.Constraints;

namespace RENNOTIX.Tools.Editor.EntityGraph.Actions
{
	internal static class PinActions
	{
		#region Constants
		/// <summary>
		/// Contract used when the entity's own "this" pin is exposed on the parent.
		/// </summary>
		private const string DEFAULT_CONTRACT = "Entity";
		#endregion

		#region Expose pin on parent
		/// <summary>
		/// Only an entity whose parent exists and is not the Scene can expose pins upward. The
		/// switch then runs the constraint for the pin kind, using the pin's name as both the
		/// source and the exposed name.
		/// </summary>
		public static bool CanExposePinOnParent(Entity entity, IPin pin)
		{
			if (entity != null &&
				entity.Parent != null &&
				!(entity.Parent is Scene))
			{
				switch (pin.Placement)
				{
					case Placement.Bottom:
						{
							string propertyName = GraphBinder.GetPropertyName(pin);
							PropertyInfo propertyInfo = entity.GetPropertyInfo(propertyName);
							ConstraintResult result = EntityConstraints.CheckExposePropertyConstraint(entity, propertyName, propertyName, propertyInfo.DataTypeID);
							return result.IsAllowed;
						}
					case Placement.Top:
						{
							// The "this" pin is exposed under the entity's own name; any other top
							// pin uses the exposed entity name bound to it.
							string name = GraphBinder.IsThisPin(pin) ? entity.Name : GraphBinder.GetExposedEntityName(pin);
							ConstraintResult result = EntityConstraints.CheckExposeEntityConstraint(entity, name);
							return result.IsAllowed;
						}
					case Placement.Left:
					case Placement.Right:
					{
							PinInfo pinInfo = GraphBinder.GetPinInfo(entity, pin);
							ConstraintResult result = EntityConstraints.CheckExposeSignalPinConstraint(entity, GraphBinder.GetEntityPinName(pin), GraphBinder.GetEntityPinName(pin), GraphBinder.IsInputPin(pin), pinInfo.DataTypeID);
							return result.IsAllowed;
					}
					default:
						{
							// Any other placement fails a debug check and reports false.
							G2Debug.Fail("Unknown placement {0}", pin.Placement);
							return false;
						}
				}
			}
			else
			{
				return false;
			}
		}

		public static void ExposePinOnParent(EntityDocument document, Entity entity, IPin pin)
		{
			// No checks of its own: each placement's helper runs its constraint and the
			// modifiability check before changing anything.
			switch (pin.Placement)
			{
				case Placement.Bottom:
					{
						ExposePropertyOnParent(document, entity, pin);
						break;
					}
				case Placement.Top:
					{
						ExposeEntityOnParent(document, entity, pin);
						break;
					}
				case Placement.Left:
				case Placement.Right:
					{
						ExposeSignalPinOnParent(document, entity, pin);
						break;
					}
				default:
					{
						G2Debug.Assert(false, string.Format("Unexpected pin placement '{0}'.", pin.Placement));
						break;
					}
			}
		}
		#endregion

		#region Expose pin on parent via dialog
		public static bool CanExposePinOnParentViaDialog(Entity entity, IPin pin)
		{
			// Unlike CanExposePinOnParent, this ignores the pin and only asks whether the entity
			// may expose anything on its parent; naming is left to the dialogs.
			return entity != null &&
					entity.Parent != null &&
					!(entity.Parent is Scene) &&
					EntityConstraints.CheckExposeOnParentConstraint(entity).IsAllowed;
		}

		public static void ExposePinOnParentViaDialog(EntityDocument document, Entity entity, IPin pin)
		{
			switch (pin.Placement)
			{
				case Placement.Bottom:
					{
						// The dialog gets a one-entity array with the pin's property preselected;
						// its DialogResult is not read here.
						Form dialog = new ExposePropertyDialog(new Entity[] { entity }, GraphBinder.GetPropertyName(pin));
						dialog.ShowDialog();
						break;
					}
				case Placement.Top:
					{
						Form dialog = new ExposeEntityDialog(entity, GraphBinder.GetExposedEntityName(pin));
						dialog.ShowDialog();
						break;
					}
				case Placement.Left:
				case Placement.Right:
					{
						Form dialog = new ExposeSignalPinDialog(entity, GraphBinder.IsInputPin(pin), GraphBinder.GetEntityPinName(pin));
						dialog.ShowDialog();
						break;
					}
				default:
					{
						G2Debug.Assert(false, string.Format("Unexpected pin placement '{0}'.", pin.Placement));
						break;
					}
			}
		}
		#endregion

		#region RemovePin
		public static bool CanRemovePin(Entity entity, IPin pin)
		{
			return EntityGraphConstraints.CheckEditPinConstraint(entity, pin).IsAllowed;
		}

		public static void RemovePin(EntityDocument document, Entity entity, IPin pin)
		{
			// The edit constraint is checked again at call time and passed through VerifyResult,
			// so a failing check shows its error and a document that cannot be modified stops the
			// removal.
			ConstraintResult result = EntityGraphConstraints.CheckEditPinConstraint(entity, pin);
			if (!VerifyResult(document, result))
			{
				return;
			}
			// Each removal finds its target by the name bound to the pin; signal pins also need
			// the direction, because input and output pins are looked up separately.
			switch (pin.Placement)
			{
				case Placement.Bottom:
					{
						CoreEntityCommands.RemoveExposedProperty(entity, GraphBinder.GetPropertyName(pin));
						break;
					}
				case Placement.Top:
					{
						CoreEntityCommands.RemoveExposedEntity(entity, GraphBinder.GetExposedEntityName(pin));
						break;
					}
				case Placement.Left:
				case Placement.Right:
					{
						CoreEntityCommands.RemoveExposedPin(entity, GraphBinder.GetEntityPinName(pin), GraphBinder.IsInputPin(pin));
						break;
					}
				default:
					{
						G2Debug.Assert(false, string.Format("Unexpected pin placement '{0}'.", pin.Placement));
						break;
					}
			}
		}
		#endregion

		#region EditExposedProperty
		public static bool CanOpenPinProperties(Entity entity, IPin pin)
		{
			return EntityGraphConstraints.CheckEditPinConstraint(entity, pin).IsAllowed;
		}

		public static void OpenPinProperties(EntityDocument document, Entity entity, IPin pin)
		{
			switch (pin.Placement)
			{
				case Placement.Bottom:
					{
						EditExposedProperty(document, entity, pin);
						break;
					}
				case Placement.Top:
					{
						EditExposedEntity(document, entity, pin);
						break;
					}
				case Placement.Left:
				case Placement.Right:
					{
						// Only signal pins get their direction passed separately; the other
						// helpers read everything from the pin.
						EditExposedSignalPin(document, entity, pin, GraphBinder.IsInputPin(pin));
						break;
					}
				default:
					{
						G2Debug.Assert(false, string.Format("Unexpected pin placement '{0}'.", pin.Placement));
						break;
					}
			}
		}
		#endregion

		#region	Private static methods.
		private static void EditExposedProperty(EntityDocument document, Entity entity, IPin pin)
		{
			ConstraintResult result = EntityGraphConstraints.CheckEditPinConstraint(entity, pin);
			if (!VerifyResult(document, result))
			{
				return;
			}
			// A null from FindExposedProperty means nothing opens. Otherwise the PropertyActions
			// dialog flow is reused with a one-entity list.
			PropertyInfo propertyInfo = entity.FindExposedProperty(GraphBinder.GetPropertyName(pin));
			if (propertyInfo != null)
			{
				IList<Entity> selection = ListUtil.GetSingleElementList(entity);
				PropertyActions.OpenExposedPropertyProperties(selection, propertyInfo.Name);
			}
		}

		private static void EditExposedSignalPin(EntityDocument document, Entity entity, IPin pin, bool isInputPin)
		{
			PinInfo? pinInfo = GraphBinder.FindExposedPinInfo(entity, pin);
			// Returns without a dialog when the pin does not map to an exposed pin on the entity.
			if (!pinInfo.HasValue)
			{
				return;
			}

			PinInfo info = pinInfo.Value;

			// The window is created once and reshown after a rejected name, unlike the add flow in
			// CompositeEntityActions, which builds a new window on each pass.
			UniversalPinPropertiesWindow propertiesWindow = new UniversalPinPropertiesWindow(info.Name + " Properties");

			propertiesWindow.NameField = info.Name;
			propertiesWindow.DisplayNameField = info.DisplayName;
			propertiesWindow.TypeField = info.DataTypeID;
			propertiesWindow.DescriptionField = info.HelpText;
			propertiesWindow.ContractFieldEnabled = false;

			while (propertiesWindow.ShowDialog() == DialogResult.OK)
			{
				ConstraintResult result = ConstraintResult.Initialize();
				// A renamed pin must pass the add constraint for the new name, and a failure
				// reopens the dialog; keeping the name needs only the edit constraint. For
				// example, renaming "In" to "Trigger" checks whether "Trigger" can be added as a
				// pin of the same direction.
				if (info.Name != propertiesWindow.NameField)
				{
					result = EntityConstraints.CheckAddExposedSignalPinConstraint(entity, propertiesWindow.NameField, isInputPin);
					if (!result.IsAllowed)
					{
						Dialog.ShowError(result.ErrorText);
						continue;
					}
				}
				else
				{
					result = EntityGraphConstraints.CheckEditPinConstraint(entity, pin);
				}

				// ModifyExposedPin gets the old name to locate the pin, plus the new field values.
				if (VerifyResult(document, result))
				{
					CoreEntityCommands.ModifyExposedPin(entity,
						info.Name, propertiesWindow.NameField,
						propertiesWindow.DisplayNameField, propertiesWindow.TypeField,
						propertiesWindow.DescriptionField, isInputPin);;
				}
				// Reached whether or not VerifyResult passed, so a modifiability refusal ends the
				// edit instead of reopening the dialog.
				break;
			}
		}

		private static void EditExposedEntity(EntityDocument document, Entity entity, IPin pin)
		{
			// Follows the same loop as EditExposedSignalPin, but keyed by exposed entity name,
			// editing the contract instead of the type, and checking a rename with the
			// add-exposed-entity constraint.
			ExposedEntityInfo info;
			if (!entity.TryGetExposedEntityInfo(GraphBinder.GetExposedEntityName(pin), out info))
			{
				return;
			}

			UniversalPinPropertiesWindow propertiesWindow = new UniversalPinPropertiesWindow(info.Name + " Properties");

			propertiesWindow.NameField = info.Name;
			propertiesWindow.DisplayNameField = info.DisplayName;
			propertiesWindow.ContractField = info.UpheldContract;
			propertiesWindow.DescriptionField = info.HelpText;
			propertiesWindow.TypeFieldEnabled = false;
			propertiesWindow.TypeFieldEnabled = false;

			while (propertiesWindow.ShowDialog() == DialogResult.OK)
			{
				ConstraintResult result = ConstraintResult.Initialize();
				if (info.Name != propertiesWindow.NameField)
				{
					result = EntityConstraints.CheckAddExposedEntityConstraint(entity, propertiesWindow.NameField);
					if (!result.IsAllowed)
					{
						Dialog.ShowError(result.ErrorText);
						continue;
					}
				}
				else
				{
					result = EntityGraphConstraints.CheckEditPinConstraint(entity, pin);
				}

				if (VerifyResult(document, result))
				{
					CoreEntityCommands.ModifyExposedEntity(entity,
						info.Name, propertiesWindow.NameField,
						propertiesWindow.DisplayNameField, propertiesWindow.ContractField,
						propertiesWindow.DescriptionField);
				}
				break;
			}
		}

		private static void ExposePropertyOnParent(EntityDocument document, Entity entity, IPin pin)
		{
			string propertyName = GraphBinder.GetPropertyName(pin);
			PropertyInfo propertyInfo = entity.GetPropertyInfo(propertyName);
			// The property's data type feeds the constraint. The command then receives the
			// property name as both source and target name, with the display name and help text
			// copied from the property.
			ConstraintResult result = EntityConstraints.CheckExposePropertyConstraint(entity, propertyName, propertyName, propertyInfo.DataTypeID);
			if (VerifyResult(document, result))
			{
				PropertyInfo info = entity.GetPropertyInfo(propertyName);
				CoreEntityCommands.ExposePropertyOrAddAliasToParent(entity, propertyName, propertyName, info.DisplayName, info.HelpText);
			}
		}

		private static void ExposeEntityOnParent(EntityDocument document, Entity entity, IPin pin)
		{
			string name = GraphBinder.GetExposedEntityName(pin);
			string contract;
			string exposedName;
			string newAlias;
			string helpText;
			// The "this" pin exposes the entity itself under its own name, with the default
			// contract and empty help text. Any other top pin re-exposes one of the entity's
			// exposed entities under the same alias, copying its contract and help text.
			if (GraphBinder.IsThisPin(pin))
			{
				exposedName = entity.Name;
				newAlias = entity.Name;
				contract = DEFAULT_CONTRACT;
				helpText = "";
			}
			else
			{
				exposedName = pin.Caption;
				newAlias = name;
				G2Debug.Assert(entity.HasExposedEntityInfo(name));
				ExposedEntityInfo info = entity.GetExposedEntityInfo(name);
				contract = info.UpheldContract;
				helpText = info.HelpText;
			}
			ConstraintResult result = EntityConstraints.CheckExposeEntityConstraint(entity, newAlias);
			if (VerifyResult(document, result))
			{
				// The add and the reference assignment sit inside one BeginCommand/EndCommand
				// pair, so they are recorded as a single "Expose entity" command.
				CommandManager.BeginCommand("Expose entity");
				CoreEntityCommands.AddExposedEntity(entity.Parent, newAlias, exposedName, contract, helpText);
				// The parent's new exposed entity points at this entity's ID together with the
				// name GraphBinder bound to the pin.
				CoreEntityCommands.SetExposedEntity(entity.Parent, newAlias, new EntityReference(entity.ID, name));
				CommandManager.EndCommand();
			}
		}

		private static void ExposeSignalPinOnParent(EntityDocument document, Entity entity, IPin pin)
		{
			PinInfo pinInfo = GraphBinder.GetPinInfo(entity, pin);
			bool isInputPin = GraphBinder.IsInputPin(pin);
			// Name, display name, help text and data type all come from the pin info, so the
			// exposed pin on the parent keeps the child's pin name.
			ConstraintResult result = EntityConstraints.CheckExposeSignalPinConstraint(entity, pinInfo.Name, pinInfo.Name, isInputPin, pinInfo.DataTypeID);
			if (VerifyResult(document, result))
			{
				CoreEntityCommands.ExposePinOrAddConnectionToParent(entity, pinInfo.Name, isInputPin, pinInfo.Name, pinInfo.DisplayName, pinInfo.HelpText);
			}
		}

		/// <summary>
		/// Two-stage gate shared by the helpers. A failing constraint is shown to the user and
		/// stops the action; a refusal from TryEnsureModifiable stops it without a dialog here.
		/// Returns true only when both pass.
		/// </summary>
		private static bool VerifyResult(EntityDocument document, ConstraintResult result)
		{
			if (!result.IsAllowed)
			{
				Dialog.ShowError(result.ErrorText);
				return false;
			}

			// Now check if we can really change the scene.
			result = document.TryEnsureModifiable(result);
			if (!result.IsAllowed)
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
