/*
 * Adds an "Edit Physics Impact Matrix" entry to the Special menu. The entry is offered only when
 * exactly one entity is in the main selection and that entity's type name contains the sound
 * physics impact matrix marker. Initialize fetches the DOM and sound services, builds the
 * selection conditions, and then builds the action, which hands the selected entity to the sound
 * service. The action looks up the group that SpecialActions creates, so SpecialActions.Initialize
 * has to run first.
 */
namespace RENNOTIX.Tools.Editor.ActionBindings
{
    using RENNOTIX.Editor.Conditions;
    using RENNOTIX.Editor.Services;
    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.EntityModel;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Selection;
    using RENNOTIX.Tools.TypeSystem;
    using RENNOTIX.ToolsBase.Model.PluginServices;
    using System.Linq;

    public static class SoundActions
    {
        private static IDOMService domService;
        private static ISoundService soundService;
        /// <summary>
        /// This condition has no id and tracks the main selection. Its delegate runs
        /// UpdateActionsAndConditions on each evaluation and then returns true.
        /// </summary>
        private static SelectionCondition actionUpdater;
        private static SelectionCondition soundPhysicsImpactMatrixSelected;

        /// <summary>
        /// Order matters here. soundService must be set before the action can run. The conditions
        /// must exist before CreateActions passes soundPhysicsImpactMatrixSelected to the action;
        /// otherwise the action would receive null.
        /// </summary>
        public static void Initialize()
        {
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            soundService = ServiceManager.Instance.GetServiceInstance<ISoundService>();

            // Initialize all the action conditions
            CreateConditions();

            // Initialize all the actions
            CreateActions();
        }

        /// <summary>
        ///     Creates all the sound action conditions.
        /// </summary>
        private static void CreateConditions()
        {
            soundPhysicsImpactMatrixSelected = new SelectionCondition(
                "SoundPhysicsImpactMatrixSelected",
                "Main",
                scene =>
                {
                    // Both lookups read the main selection of Entity objects, so an empty or
                    // multiple selection falls through to false. For example, two selected matrix
                    // entities give false, and the entry stays hidden.
                    if (Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle())
                    {
                        EntityType selectedEntityType = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First().EntityType;
                        // An entity without a type cannot match, so it yields false instead of
                        // dereferencing null.
                        if (selectedEntityType != null)
                            return selectedEntityType.TypeName.Contains("Sound.HM5PhysicsImpactMatrix");
                    }

                    return false;
                });

            // Create a conditions that makes sure all conditions and actions gets updated when new selections are made
            actionUpdater = new SelectionCondition(
                null,
                "Main",
                scene =>
                {
                    UpdateActionsAndConditions();
                    return true;
                });
        }

        /// <summary>
        ///     Creates all the sound actions.
        /// </summary>
        private static void CreateActions()
        {
            // Relies on SpecialActions.Initialize having already created the group with this id.
            ActionGroup specialGroup = Singleton<ActionManager>.Instance.GetGroup("SpecialGroup");
            ActionGroup soundActionGroup = new ActionGroup("Sound", string.Empty, specialGroup);
            soundActionGroup.IsSeparated = true;

            // HideWhenDisabled removes the menu entry while soundPhysicsImpactMatrixSelected is
            // false, instead of showing it greyed out.
            DelegateAction editPhysicsImpactMatrixAction = new DelegateAction("Special.EditPhysicsImpactMatrix", "Edit Physics Impact Matrix", specialGroup,
                soundPhysicsImpactMatrixSelected, OpenPhysicsImpactMatrix)
            {
                HideWhenDisabled = true
            };
        }

        private static void UpdateActionsAndConditions()
        {
        }

        private static void OpenPhysicsImpactMatrix(Action a)
        {
            // The enabling condition already requires a single selection. The assert restates that
            // precondition before First() is taken; the true flag is passed on to the sound
            // service unchanged.
            G2Debug.Assert(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle());
            soundService.OnNewPhysicsImpactMatrixSelected(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First(), true);
        }

        private static Scene Scene
        {
            get
            {
                return domService.CurrentScene;
            }
        }
    }
}
