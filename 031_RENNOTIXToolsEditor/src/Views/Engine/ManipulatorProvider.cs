/*
 * Answers the engine's manipulator queries against the current Scene. It turns entity references
 * into entities, drops any that cannot be found, and delegates to ManipulatorUtil for type
 * selection and edit mode. Permission checks go to a ManipulatorHelper chosen by manipulator type.
 * Scatter manipulators get ScatterManipulatorHelper, and every other type gets the shared default
 * helper. Scene must be set before the queries return anything useful.
 */
namespace RENNOTIX.Tools.Editor.Views.Engine
{
    using System.Collections.Generic;
    using System.Linq;

    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.EntityModel;
    using RENNOTIX.Tools.Exchange;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Constraints;
    using RENNOTIX.Tools.Editor.Views.Engine.Manipulator;
    using RENNOTIX.ToolsBase.Model.EngineInterface;

    /// <summary>
    /// Class that provides the engine with manipulators that are
    /// aware of the resource they are manipulating.
    /// </summary>
    internal sealed class ManipulatorProvider : IManipulatorProvider
    {
        public ManipulatorProvider()
        {
            // The registry is keyed by innermost source resource ID, which matches the lookup in
            // GetManipulateHelper. Only the scatter manipulator type is registered here.
            manipulatorHelpers = new Dictionary<ResourceID, ManipulatorHelper>
            {
                { new ResourceID("modules:/tool.editorserver.moduleinfo?ZManipulatorScatter.class"), new ScatterManipulatorHelper() },
            };
        }

        public Scene Scene
        {
            get { return scene; }
            set { scene = value; }
        }

        public IEnumerable<ResourceID> GetManipulatorEntityTypesFromSelection(
            IEnumerable<EntityReference> selected, EditMode editMode)
        {
            // With no scene, this returns the same single Empty entry that ManipulatorUtil returns
            // when nothing matches, rather than an empty sequence.
            if (Scene == null)
            {
                return new ResourceID[] { ResourceID.Empty };
            }

            // References that FindEntity cannot resolve are filtered out. The query is lazy, so it
            // runs again each time the result is enumerated.
            IEnumerable<Entity> selected_entities =
                selected.Select(r => scene.FindEntity(r))
                .Where(e => !object.ReferenceEquals(e, null));

            return ManipulatorUtil.GetManipulatorEntityTypesFromSelection(selected_entities, editMode);
        }

        public bool SupportsSelectionChange(ResourceID manipulatorEntityType)
        {
            return ManipulatorUtil.SupportsSelectionChange(manipulatorEntityType);
        }

        /// <summary>
        /// Returns the EditMode from the manipulatorEntityType
        /// </summary>
        public EditMode GetEditModeFromManipulatorEntityType(
            ResourceID manipulatorEntityType) 
        {
            return ManipulatorUtil.GetEditMode(manipulatorEntityType);
        }

        public void TryEnsureCanManipulate(ResourceID manipulatorEntityType, 
            IEnumerable<EntityReference> entityReferences)
        {
            // Without a scene this does nothing and throws nothing, so no checkout or
            // modifiability prompt happens.
            if(this.scene != null)
            {
                IEnumerable<Entity> entities = this.Scene.FindEntities(entityReferences).ExceptNull();

                ManipulatorHelper helper = this.GetManipulateHelper(manipulatorEntityType);

                helper.TryEnsureCanManipulate(manipulatorEntityType, entities);
            }            
        }

        public bool QueryCanManipulate(ResourceID manipulatorEntityType, 
            IEnumerable<EntityReference> entityReferences)
        {
            if (this.scene != null)
            {
                // Null entities are removed before the helper sees them, so helpers can read
                // properties without checking for null.
                IEnumerable<Entity> entities = this.Scene.FindEntities(entityReferences).ExceptNull();

                ManipulatorHelper helper = this.GetManipulateHelper(manipulatorEntityType);

                bool result = helper.QueryCanManipulate(manipulatorEntityType, entities);

                return result;
            }

            // With no scene, manipulation is reported as not allowed.
            return false;
        }

        private ManipulatorHelper GetManipulateHelper(ResourceID manipulaterEntityType)
        {
            ManipulatorHelper manipulatorHelper;
            // The lookup uses the innermost source ID, so an ID derived from a registered type
            // still finds its specific helper.
            if (this.manipulatorHelpers.TryGetValue(manipulaterEntityType.InnermostSourceResourceID, out manipulatorHelper))
            {
                return manipulatorHelper;
            }

            // Any unregistered type, including Empty, falls back to the default helper.
            return this.defaultManipulateHelper;
        }

        private Scene scene;

        private readonly Dictionary<ResourceID, ManipulatorHelper> manipulatorHelpers;
        private readonly ManipulatorHelper defaultManipulateHelper = new ManipulatorHelper();
    }
}
