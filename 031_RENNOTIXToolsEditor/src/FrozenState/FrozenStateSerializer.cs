/*
 * Keeps which entities of the current scene are frozen in the editor as a scene setting, and
 * reapplies that frozen state when scene settings load. The constructor subscribes to the settings
 * service's saving and loaded events. On saving, a FrozenStateCollection is filled from the
 * scene's frozen entities and stored under "FrozenEntities". On loading, the collection is read
 * back and filtered to ids the current scene can still resolve, and those entities are frozen in a
 * single command call.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;



namespace RENNOTIX.Tools.Editor.FrozenState
{
    public sealed class FrozenStateSerializer
    {
        private readonly IUserSettings userSettings;

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="userSettingsService"></param>
        internal FrozenStateSerializer(IUserSettingsService userSettingsService)
        {
            this.userSettings = userSettingsService.UserSettings;

            userSettingsService.SceneSettingsLoaded+=new Action(userSettingsService_SceneSettingsLoaded);
            userSettingsService.SceneSettingsSaving+=new Action(userSettingsService_SceneSettingsSaving);
       }

        void userSettingsService_SceneSettingsSaving()
        {
            FrozenStateCollection frozenCollection = new FrozenStateCollection();

            IDOMService domService = (IDOMService)ServiceManager.Instance.GetServiceInstance<IDOMService>();
            frozenCollection.Set(domService.CurrentScene);

            // The key written here must match the one read back on load.
            userSettings.SetSceneSetting("FrozenEntities", frozenCollection);
        }

        void userSettingsService_SceneSettingsLoaded()
        {
            FrozenStateCollection frozenCollection = userSettings.GetSetting<FrozenStateCollection>("FrozenEntities");

            IDOMService domService = (IDOMService)ServiceManager.Instance.GetServiceInstance<IDOMService>();
            var scene = domService.CurrentScene;

            // When no collection is returned, the frozen state of the scene's entities is left
            // unchanged.
            if (frozenCollection != null)
            {
                List<Entity> entities = new List<Entity>();

                foreach (EntityID id in frozenCollection.Get(scene))
                {
                    Entity entity = scene.FindEntity(id);
                    // Get already drops unresolved ids, so this null check only guards against a
                    // second lookup failing.
                    if (entity != null) entities.Add(entity);
                }

                CoreEntityCommands.SetEditorFrozenState(entities, true);
            }

        }

        public sealed class FrozenStateCollection
        {
            public IEnumerable<EntityID> Get(Scene scene)
            {
                List<EntityID> entityIDs = new List<EntityID>();

                // A null scene yields an empty list instead of failing.
                if (scene!=null)
                {
                    foreach (EntityID id in this.frozenEntities)
                    {
                        Entity entity = scene.FindEntity(id);
                        if (entity != null) entityIDs.Add(id);
                    }
                }

                return entityIDs;
            }

            public void Set(Scene scene)
            {
                // A null scene keeps the previously stored ids. Otherwise the list is cleared and
                // rebuilt, so repeated calls do not accumulate duplicates.
                if (scene == null) return;

                frozenEntities.Clear();

                foreach (Entity entity in scene.EntitiesWithFrozenState)
                {
                    frozenEntities.Add(entity.ID);
                }
            }

            /// <summary>
            /// List of ids of frozen entities.
            /// </summary>
            public readonly List<EntityID> frozenEntities = new List<EntityID>();
        }

    }

 }
