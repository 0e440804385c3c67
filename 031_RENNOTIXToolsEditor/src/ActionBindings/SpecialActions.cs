namespace RENNOTIX.Tools.Editor.ActionBindings
{
    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.G2Utility;

    public static class SpecialActions
    {
        public static void Initialize()
        {
            // Here you have to mount actions defined in other apps onto actions defined here, e.g. in-game camera related actions

            CreateActions();
        }

        private static void CreateActions()
        {
            // Create the special menu group
            ActionGroup specialGroup = new ActionGroup("SpecialGroup", "Special");
            // The id "SpecialGroup" is what other action bindings look up to mount their items
            // here.
            specialGroup.IsSeparated = true;
            // With sorting on, items mounted here from several places show in sorted order rather
            // than registration order.
            specialGroup.IsSorted = true; // need this for actions to be sorted
        }
    }
}
