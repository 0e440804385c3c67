/*
 * Builds the sequence list view's toolbar actions and carries them out. Initialize stores the
 * owning control in a static field, puts a create action and a delete action into a nested action
 * group and binds that group to the toolbar. The two private handlers run later as action
 * callbacks and use the stored control as the owner of their dialogs, so Initialize must run
 * before either action fires. Create opens a wizard, and delete confirms, checks constraints and
 * then deletes inside a composite command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.SequenceEditor.Constraints;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    internal static class SequenceListViewActions
    {
        #region Fields (5) 

        private const String SEQUENCE_LISTVIEW_ID = "SequenceListView";
        private const String SEQUENCE_LISTVIEW_TOOLBAR_ID = "SequenceListView.Toolbar";
        private const String SEQUENCE_LISTVIEW_CREATE_ID = "SequenceListView.CreateSequence";
        private const String SEQUENCE_LISTVIEW_DELETE_ID = "SequenceListView.DeleteSequence";

        /// <summary>
        /// Shared by both handlers, and each later Initialize call overwrites it, so dialogs follow
        /// the most recently initialized list view.
        /// </summary>
        private static Control parentControl;

        #endregion Fields 

        #region Methods (3) 

        // Public Methods (1) 

        public static void Initialize(SequenceListView parent, ToolStrip toolbar)
        {
            G2Debug.AssertNotNull(toolbar);
            G2Debug.AssertNotNull(parent);
            parentControl = parent;
            // Assemble Action Groups for toolbar
            ActionGroup sequenceListviewGroup = new ActionGroup(SEQUENCE_LISTVIEW_ID);
            // The toolbar group gets sequenceListviewGroup as its last argument, and only that
            // outer group is registered with the toolbar at the end.
            ActionGroup toolbarGroup = new ActionGroup(SEQUENCE_LISTVIEW_TOOLBAR_ID, String.Empty, sequenceListviewGroup);

            // Register Actions
            var resources = new ComponentResourceManager(typeof(SequenceListView));
            var createSequence = new DelegateAction(
                qualifiedName: SEQUENCE_LISTVIEW_CREATE_ID,
                displayName: "Create new Sequence...",
                group: toolbarGroup,
                condition: /* always */ null,
                wrappedAction: CreateSequence)
            {
                Image = (Image)resources.GetObject("mTSCreateSequence.Image"),
                IsUserOperationStackAction = false,
            };

            // Unlike create, this action has a selection condition and the Delete key as a
            // shortcut, and it leaves IsUserOperationStackAction at its default.
            var deleteSequence = new DelegateAction(
                qualifiedName: SEQUENCE_LISTVIEW_DELETE_ID,
                displayName: "Delete Selected Sequence",
                group: toolbarGroup,
                condition: new SequenceEntitySelectedCondition(),
                wrappedAction: DeleteSequence)
            {
                Image = (Image)resources.GetObject("mTSDeleteSequence.Image"),
                Shortcut = Keys.Delete,
            };

            sequenceListviewGroup.RegisterToolStrip(toolbar);
        }

        /// <summary>
        /// Opens the wizard for the creation of a new Sequence
        /// </summary>
        private static void CreateSequence()
        {
            // If nothing is selected, FirstOrDefault yields null and the scene is used instead, so
            // the wizard then gets the current scene as both arguments.
            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            // The currently selected entity in level view and the scene
            Entity level = RENNOTIX.Tools.G2Utility.Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().FirstOrDefault() ?? domService.CurrentScene;
            Entity level2 = level;
            // Open wizard
            SequenceWizardForm.Show(parentControl, domService.CurrentScene, level2);
        }

        /// <summary>
        /// Deletes the sequence that is currently selected.
        /// </summary>
        private static void DeleteSequence()
        {
            IReadOnlyCollection<Entity> entities = RENNOTIX.Tools.G2Utility.Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
            // TryFindSequence may find no sequence in the selection, and the method then returns
            // without any message.
            Entity sequence = SequenceEditorService.TryFindSequence(entities);
            if (sequence == null) { return; }

            string message = String.Format("Are you sure you want to delete the sequence '{0}'?", sequence.Name);
            // The user confirms before any constraint check runs, so a refusal afterwards still
            // follows a yes answer.
            if (!Dialog.Confirm(parentControl, message)) { return; }

            ConstraintResult result = SequenceEditorConstraints.CheckEditSequenceConstraint(sequence, null);
            // The document check may show its own error dialog and can turn an allowed result into
            // a refused one.
            result = RENNOTIX.Tools.G2Utility.DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);

            if (!result.IsAllowed) { return; }

            // Groups the deletion as one named command, and Commit is reached only if DeleteEntity
            // returns normally.
            using (var composite = new CompositeCommandScope("Sequence editor: Delete Sequence"))
            {
                CoreEntityCommands.DeleteEntity(sequence);
                composite.Commit();
            }
        }

        #endregion Methods 
    }
}
