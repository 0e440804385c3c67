/*
 * Builds the action group for entity list windows. Initialize first creates two selection
 * conditions, one true when the active selection holds any EntityListItem and one when it holds
 * any Entity. It then builds a group with a separated subgroup of two actions gated by those
 * conditions, followed by shared editor actions added by name. When invoked, both own actions read
 * the active selection and pass it either to the list manager or to the scene selection command.
 */
#region Using Directives

using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityListWindows.Properties;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Selection;

#endregion

namespace RENNOTIX.Editor.EntityListWindows
{
    internal static class EntityListWindowActions
    {
        private static SelectionCondition entityListItemsSelected;
        private static SelectionCondition entitiesSelected;

        /// <summary>
        /// Conditions must exist before the actions are built, because CreateActions passes the
        /// condition fields to the DelegateAction constructors; in reverse order they would receive
        /// null.
        /// </summary>
        public static void Initialize()
        {
            CreateConditions();
            CreateActions();
        }

        public static ActionGroup Actions { get; private set; }

        private static void CreateConditions()
        {
            // The scene argument is ignored; each condition checks only the global active
            // selection.
            entityListItemsSelected = new SelectionCondition("EntityList.SelectionNotEmpty", "Active",
                scene => SelectionManager.Instance.GetActiveSelection<EntityListItem>().Any());
            entitiesSelected = new SelectionCondition("EntityList.EntitiesSelected", "Active",
                scene => SelectionManager.Instance.GetActiveSelection<Entity>().Any());
        }

        private static void CreateActions()
        {
            Actions = new ActionGroup("EntityListActionGroup");

            ActionGroup actions = new ActionGroup("EntityListActions", "", Actions)
            {
                IsSeparated = true
            };

            DelegateAction removeFromList = new DelegateAction("EntityList.RemoveFromList", "Remove from list",
                actions, entityListItemsSelected, RemoveFromList);
            removeFromList.Image = Resources.cross;
            removeFromList.Shortcut = Keys.Delete;

            DelegateAction handleSelectInScene = new DelegateAction("EntityList.SelectInSceneTree",
                "Select in scene tree", actions, entitiesSelected, SelectInScene);
            handleSelectInScene.Shortcut = Keys.S;

            // These shared actions are referenced by name rather than created here.
            Actions.AddAction("Edit.UndoGroup");
            Actions.AddAction("Edit.Copy");
            Actions.AddAction("Edit.Delete");
            Actions.AddAction("Edit.HideGroup");
            Actions.AddAction("Edit.FreezeGroup");
            Actions.AddAction("Edit.GraphViewGroup");
            Actions.AddAction("File.CheckOutEntities");
            Actions.AddAction("Edit.ZoomGroup");
            Actions.AddAction("Edit.EntityTypeResourceGroup");
            
            // This is the only entry added through AddActionIfExists instead of AddAction.
            Actions.AddActionIfExists("Edit.DebugGroup");
        }

        private static void RemoveFromList(Action a)
        {
            EntityListManager.Instance.RemoveItems(SelectionManager.Instance.GetActiveSelection<EntityListItem>());
        }

        private static void SelectInScene(Action a)
        {
            CoreEntityCommands.SelectEntities(SelectionManager.Instance.GetActiveSelection<Entity>());
        }
    }
}
