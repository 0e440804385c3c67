/*
 * Persists which entities are hidden in the editor as a per-scene user setting named
 * HiddenEntities. The serializer subscribes to the settings service when it is constructed. When
 * settings are saved, it records the IDs of every hidden entity in the current scene. When
 * settings are loaded, it reads the stored IDs, keeps those that still resolve to entities, and
 * hides them with one SetEditorHiddenState call.
 */
using System.Collections.Generic;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.HideState
{
    public sealed class HideStateSerializer
    {
        private readonly IUserSettings userSettings;

        internal HideStateSerializer(IUserSettingsService userSettingsService)
        {
            userSettings = userSettingsService.UserSettings;
            userSettingsService.SceneSettingsLoaded += userSettingsService_SceneSettingsLoaded;
            userSettingsService.SceneSettingsSaving += userSettingsService_SceneSettingsSaving;
        }

        private void userSettingsService_SceneSettingsSaving()
        {
            var hideStateCollection = new HideStateCollection();
            var dom = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // Set walks AllEntitiesRecursive, so hidden entities at any depth are stored, not only
            // top-level ones.
            hideStateCollection.Set(dom.CurrentScene);

            userSettings.SetSceneSetting("HiddenEntities", hideStateCollection);
        }

        private void userSettingsService_SceneSettingsLoaded()
        {
            var hsc = userSettings.GetSetting<HideStateCollection>("HiddenEntities");
            var dom = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            var scene = dom.CurrentScene;

            // With no stored setting nothing is hidden, and the entities' current state is left as
            // it is.
            if (hsc != null)
            {
                var hiddenEntities = new List<Entity>();
                foreach (var id in hsc.Get(scene))
                {
                    var e = scene.FindEntity(id);
                    if (e != null)
                    {
                        hiddenEntities.Add(e);
                    }
                }

                // All resolved entities go in one call. If none of the stored IDs resolve, the
                // list passed is empty.
                CoreEntityCommands.SetEditorHiddenState(hiddenEntities, true);
            }
        }


        public sealed class HideStateCollection
        {
            public readonly List<EntityID> hiddenEntities = new List<EntityID>();

            /// <summary>
            /// Returns only the entities that still exist in the scene
            /// </summary>
            public IEnumerable<EntityID> Get(Scene scene)
            {
                // A null scene yields an empty result, so the load path then hides nothing.
                var result = new List<EntityID>();
                if (scene != null)
                {
                    foreach (var id in hiddenEntities)
                    {
                        var e = scene.FindEntity(id);
                        if (e != null)
                        {
                            result.Add(id);
                        }
                    }
                }

                return result;
            }

            public void Set(Scene scene)
            {
                if (scene == null)
                {
                    return;
                }

                // Clearing first makes repeated Set calls replace the list instead of appending
                // duplicates. A null scene returns earlier and leaves the list unchanged.
                hiddenEntities.Clear();

                foreach (var e in scene.AllEntitiesRecursive)
                {
                    if (e.IsHidden)
                    {
                        hiddenEntities.Add(e.ID);
                    }
                }
            }
        }
    }
}
