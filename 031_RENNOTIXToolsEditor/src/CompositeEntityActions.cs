/*
 * Adds input pins, output pins and exposed entities to the single selected entity of the current
 * document. All three Can* checks share CanAddPinToSelection. Each action runs a modal dialog
 * loop: the entered name is checked against the matching add constraint, and on failure an error
 * is shown and the dialog reopens, until the name passes or the user cancels. Only then does the
 * document's TryEnsureModifiable decide whether the core command that changes the entity runs.
 */
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;

namespace RENNOTIX.Tools.Editor
{
	internal static class CompositeEntityActions
	{
		#region Input/output pins
		public static bool CanAddInputPinToSelection(EntityDocument document)
		{
			return CanAddPinToSelection(document);
		}

		public static void AddInputPinToSelection(EntityDocument document)
		{
			// Reads the selection from EntityConstraints and does not re-check it; the
			// single-selection requirement lives in CanAddInputPinToSelection.
			Entity entity = EntityConstraints.SelectedEntity;
			AddExposedPinViaDialog(document, entity, true);
		}

		public static bool CanAddOutputPinToSelection(EntityDocument document)
		{
			return CanAddPinToSelection(document);
		}

		public static void AddOutputPinToSelection(EntityDocument document)
		{
			Entity entity = EntityConstraints.SelectedEntity;
			AddExposedPinViaDialog(document, entity, false);
		}
		#endregion

		#region Exposed entities
		public static bool CanAddExposedEntityToSelection(EntityDocument document)
		{
			return CanAddPinToSelection(document);
		}

		public static void AddExposedEntityToSelection(EntityDocument document)
		{
			Entity entity = EntityConstraints.SelectedEntity;

			// Starts from a name derived from the given base that the selected entity does not
			// already use for an exposed entity.
			string name = Util.FindUnusedEntityExposingName(entity, "MyExposedEntity");

			UniversalPinPropertiesWindow propertiesWindow;
			ConstraintResult result;

			// Loop until the user either cancels or enters a legit name.
			do
			{
				// A new window is built on every pass and prefilled from the original suggested
				// name, so a rejected entry is not carried into the next attempt.
				propertiesWindow = new UniversalPinPropertiesWindow("New Exposed Entity")
				{
					NameField = name,
					DisplayNameField = name,
					ContractField = DEFAULT_CONTRACT,
					TypeFieldEnabled = false
				};

				DialogResult dialogResult = propertiesWindow.ShowDialog();

				if (dialogResult != DialogResult.OK)
				{
					// User cancelled the dialog.
					return;
				}

				// Only the entered name is checked here; display name, contract and description go
				// straight to the add command.
				result = EntityConstraints.CheckAddExposedEntityConstraint(entity, propertiesWindow.NameField);
				if (result.IsAllowed)
				{
					break;
				}

				Dialog.ShowError(result.ErrorText);
			}
			while (true);

			// Now check if we can really change the scene.
			ConstraintResult result2 = document.TryEnsureModifiable(result);
			// A refusal here returns silently, while a rejected name in the loop above is shown
			// with Dialog.ShowError.
			if (!result2.IsAllowed)
			{
				return;
			}

			CoreEntityCommands.AddExposedEntity(entity,
				propertiesWindow.NameField,
				propertiesWindow.DisplayNameField,
				propertiesWindow.ContractField,
				propertiesWindow.DescriptionField);
		}
		#endregion

		#region Private static methods
		/// <summary>
		/// Shared body of the input and output pin actions. isInputPin picks the dialog title, the
		/// set of names searched for an unused one, and the direction passed to both the constraint
		/// check and AddExposedPin.
		/// </summary>
		private static void AddExposedPinViaDialog(EntityDocument document, Entity entity, bool isInputPin)
		{
			string name = Util.FindUnusedPinName(entity, isInputPin, "MyPin");

			UniversalPinPropertiesWindow propertiesWindow;
			ConstraintResult result;

			// Loop until the user either cancels or enters a legit name.
			do
			{
				// For example, isInputPin true gives the title "New Input Pin"; the type starts at
				// the void type id, and the contract field is disabled because a pin carries a
				// type, not a contract.
				propertiesWindow = new UniversalPinPropertiesWindow("New " + (isInputPin ? "Input" : "Output") + " Pin")
				{
					NameField = name,
					DisplayNameField = name,
					TypeField = TypeInfoManager.voidTypeID,
					ContractFieldEnabled = false
				};

				DialogResult dialogResult = propertiesWindow.ShowDialog();

				if (dialogResult != DialogResult.OK)
				{
					// User cancelled the dialog.
					return;
				}

				result = EntityConstraints.CheckAddExposedSignalPinConstraint(entity, propertiesWindow.NameField, isInputPin);
				if (result.IsAllowed)
				{
					break;
				}

				Dialog.ShowError(result.ErrorText);
			}
			while (true);

			// Now check if we can really change the scene.
			ConstraintResult result2 = document.TryEnsureModifiable(result);
			if (!result2.IsAllowed)
			{
				return;
			}

			CoreEntityCommands.AddExposedPin(entity,
				propertiesWindow.NameField, propertiesWindow.DisplayNameField,
				propertiesWindow.DescriptionField, propertiesWindow.TypeField, isInputPin);
		}

		private static bool CanAddPinToSelection(EntityDocument document)
		{
			// Short-circuit order matters: SelectedEntity is read only after
			// IsSingleEntitySelected is true, and nothing else runs when the document or its scene
			// entity is null.
			return document != null &&
				document.SceneEntity != null &&
				EntityConstraints.IsSingleEntitySelected &&
				EntityConstraints.CheckAddPinConstraint(EntityConstraints.SelectedEntity).IsAllowed;
		}
		#endregion

		#region Constants
		/// <summary>
		/// Contract prefilled in the new exposed entity dialog.
		/// </summary>
		private const string DEFAULT_CONTRACT = "Entity";
		#endregion
	}
}
