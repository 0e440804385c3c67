/*
 * Provides sound tooling inside the editor: it listens to resource selection, entity selection,
 * document switches and the property grid, and adds sound menu actions. Each change in resource
 * selection recomputes a set of conditions, and those conditions show or hide the Edit Sound
 * Definitions and audio-event preview actions. Those actions then call the engine service or open
 * dock editors that are created only when first needed. Selecting a physics impact matrix entity
 * feeds the impact matrix editor. The engine reports the end of a preview through a remote call
 * that clears the preview flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aga.Controls.Tree;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.Editor.SoundServices.PropertyEditors;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;
using RENNOTIX.Tools.Packers.Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.BugDatabase;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using MetaDB;
using Action=RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.SoundServices
{
    /// <summary>
    /// Of the listed dependencies, the constructor fetches IDOMService, IEngineService,
    /// IResourceActionsService, IEntityPropertyGridService and IPanelService from ServiceManager,
    /// so these must be available before startup.
    /// </summary>
    [PluginDependency(typeof (IDOMService))]
    [PluginDependency(typeof (IEngineService))]
    [PluginDependency(typeof (ISourceControlService))]
    [PluginDependency(typeof (IUserSettingsService))]
    [PluginDependency(typeof (IResourceActionsService))]
    [PluginDependency(typeof (IEntityPropertyGridService))]
    [PluginDependency(typeof (IPanelService))]
    [PluginService(Description = "Sound Exporter Service", Version = "1.0.0.0")]
    public sealed class SoundService : ISoundService, IPlugin
    {
        #region State

        private readonly IResourceActionsService resourceActionsService;

        /// <summary>
        /// Stays null until the panel service or a selection first asks for the window; after that
        /// it is reused.
        /// </summary>
        private SoundPhysicsImpactMatrixEditor soundPhysicsImpactMatrixWindow;

        private SoundDefinitionsEditor soundDefinitionsEditor;

        private Dictionary<string, EntityReference> groupMappings = new Dictionary<string, EntityReference>();

        #endregion

        #region Conditions

        /// <summary>
        /// The three resource conditions are recomputed together on every resource selection
        /// change, and the resource actions built in CreateResourceActions combine them.
        /// </summary>
        private readonly SimpleCondition soundDefinitionsResourceCurrent = new SimpleCondition("SoundService.SoundDefinitionsResourceCurrent");
        private readonly SimpleCondition audioEventResourceCurrent = new SimpleCondition("SoundService.AudioEventResourceCurrent");
        private readonly SimpleCondition singleResourceSelected = new SimpleCondition("SoundService.SingleResourceSelected");
        private readonly SimpleCondition resourceSelected = new SimpleCondition("SoundService.ResourceSelected");
        /// <summary>
        /// Starts false and is raised only while the engine previews an event. It is lowered by the
        /// stop action or by the engine's OnPreviewAudioEventEnded callback.
        /// </summary>
        private readonly SimpleCondition previewingAudioEvent = new SimpleCondition("SoundService.PreviewingAudioEvent", false);

        /// <summary>
        /// Null until the first recording starts. Each later start overwrites it, so stopping
        /// always refers to the latest file.
        /// </summary>
        private string recordFileName;

        #endregion

        #region Dependencies

        private readonly IEntityPropertyGridService propGridService;
        private readonly IEngineService engineService;

        private IDOMService domService;

        #endregion

        private Scene curScene;

        #region Constructor

        [PluginStartup]
        public SoundService(IServiceManager dontUseMe)
        {
            // The constructor ignores its parameter and resolves every service through
            // ServiceManager.Instance. This field must be set before CreateResourceActions runs,
            // because that method adds its group to this service.
            resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
            resourceActionsService.SelectedResourcesChanged += resourceActionsService_SelectedResourcesChanged;

            var panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            // The Ensure methods are passed as factories, so the panel service can build each
            // editor on demand under its dock key. The Show methods later activate these same
            // keys.
            panelService.RegisterDockWindow(EnsureSoundPhysicsImpactMatrixWindowIsCreated,
                "DockKey_SoundPhysicsImpactMatrixEditor");
            panelService.RegisterDockWindow(EnsureSoundDefinitionsEditorIsCreated,
                "DockKey_SoundDefinitionsEditor");


            CreateResourceActions();
            propGridService = ServiceManager.Instance.GetServiceInstance<IEntityPropertyGridService>();
            propGridService.ReadyForPropertyEditors += propGridService_ReadyForPropertyEditors;
            engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();

            // The engine calls back by this name when a preview finishes on its own, which keeps
            // the stop action from staying enabled.
            Singleton<RemoteCallManager>.Instance.RegisterFunction("OnPreviewAudioEventEnded", new GenericDelegates.VoidFunc(OnPreviewAudioEventEnded));

            panelService.InitializationFinished += panelService_InitializationFinished;

            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            domService.CurrentDocumentChanged += domService_DocumentChanged;
            domService.CurrentDocumentChanging += domService_DocumentChanging;

            Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;
        }

        [PluginShutdown]
        public void Shutdown()
        {
            
        }

        #endregion

        void domService_DocumentChanged(IEntityDocument newCurrentDocument)
        {
            // A null document leaves curScene null rather than keeping the previous scene.
            curScene = newCurrentDocument?.SceneEntity;
        }

        void domService_DocumentChanging()
        {
        }

        void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Selection changes for other types are ignored, so only entity selection can reach
            // the impact matrix editor.
            if (!changedSelectionTypes.Contains(typeof(Entity)))
            {
                return;
            }

            if (Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle())
            {
                var selectedEntity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();

                // The check is a substring match on the type name, so any entity type whose name
                // contains PhysicsImpactMatrix qualifies. Passing false means a hidden editor is
                // not opened; it only follows the selection while it is visible.
                if (selectedEntity.EntityType != null && selectedEntity.EntityType.TypeName.Contains("PhysicsImpactMatrix"))
                {
                    OnNewPhysicsImpactMatrixSelected(selectedEntity, false);
                }
            }
        }

        void OnPreviewAudioEventEnded()
        {
            previewingAudioEvent.Value = false;
        }

        private void propGridService_ReadyForPropertyEditors(IEntityPropertyGridService service)
        {
            // Runs only once the property grid signals it is ready, so the volume editor factory
            // is not registered too early.
            propGridService.AddPropertyEditorFactory(new VolumeEditorFactory());
        }

        #region IPlugin Members

        [PluginCanClose]
        public bool CanClose()
        {
            // When the definitions editor was never created there is nothing unsaved, so closing
            // is allowed. Otherwise the editor decides.
            bool bCanClose = (soundDefinitionsEditor == null || soundDefinitionsEditor.CanClose());

            return bCanClose;
        }

        #endregion

        private void panelService_InitializationFinished()
        {
            // Nests a Sound Services submenu under the existing Tools.Sound group. The menu is
            // built after panel initialization rather than in the constructor.
            var main_group = Singleton<ActionManager>.Instance.GetGroup("Tools.Sound");
            var new_group = new ActionGroup("SoundServices", "Sound Services", main_group);
            new_group.IsSubMenu = true;

            DelegateAction toolTab_action = null;
            toolTab_action = new DelegateAction("SoundServices.SoundPhysicsImpactMatrixEditor", "Sound Physics (Material) Impact Matrix Editor", new_group, null, ShowSoundPhysicsImpactMatrixEditor);
            toolTab_action.UsingEllipses = true;

            toolTab_action = new DelegateAction("SoundServices.SoundDefinitionsEditor", "Sound Definitions Editor", new_group, null, ShowSoundDefinitionsEditor);
            toolTab_action.UsingEllipses = true;

            toolTab_action = new DelegateAction("SoundServices.StartRecordingOutput", "Start Recording Output", new_group, null, StartSoundOutputRecording);
            toolTab_action = new DelegateAction("SoundServices.StopRecordingOutput", "Stop Recording Output", new_group, null, StopSoundOutputRecording);
        }

        #region Editor Actions

        private void CreateResourceActions()
        {
            //load the sound definitions action
            var editSoundDefinitionsAction = new DelegateAction(
                "SoundServices.EditSoundDefinitions",
                "Edit Sound Definitions",
                CompoundCondition.AND(soundDefinitionsResourceCurrent, singleResourceSelected),
                SoundService_EditSoundDefinitions)
            {HideWhenDisabled = true};

            // Enabled only when exactly one resource is selected and it resolves to an audio
            // event. HideWhenDisabled removes it from the menu otherwise.
            var previewRalbetroEventAction = new DelegateAction(
                "SoundServices.PreviewAudioEvent",
                "Preview Audio Event",
                CompoundCondition.AND(audioEventResourceCurrent, singleResourceSelected),
                SoundService_PreviewAudioEvent)
            {HideWhenDisabled = true};

            // Its enablement is tied only to the preview flag, so it appears only while a preview
            // runs, whatever is selected.
            var stopPreviewRalbetroAction = new DelegateAction(
                "SoundServices.StopPreviewAudioEvent",
                "Stop Previewing Audio Event",
                previewingAudioEvent,
                SoundService_StopPreviewAudioEvent)
            { HideWhenDisabled = true };

            //add a separator because this is a GlobalAction
            var actionGroup = new ActionGroup("SoundServices.ResourceActions",
                new Action[] { editSoundDefinitionsAction, previewRalbetroEventAction, stopPreviewRalbetroAction });
            actionGroup.IsSeparated = true;

            //add it to the static Action that doesn't have a corresponding tree node
            resourceActionsService.CustomResourceActionGroups.AddAction(actionGroup, true);
        }



        private void resourceActionsService_SelectedResourcesChanged()
        {
            //now update conditions
            singleResourceSelected.Value = resourceActionsService.SelectedResources.IsSingle();
            // Single-selection and any-selection are derived from the same list. An empty
            // selection makes both false.
            resourceSelected.Value = resourceActionsService.SelectedResources.Any();

            if (singleResourceSelected.Value)
            {
                //set conditions
                var id = resourceActionsService.SelectedResources.Single();
                // Derived resources are mapped back to their source before the check, so a
                // resource built from a .sdefs source still counts as sound definitions.
                var derivedType = GetSourceResource(id);

                // Lowercasing makes the check case-insensitive: a source ending in SDEFS sets
                // soundDefinitionsResourceCurrent to true.
                var ext = derivedType.Extension.ToLowerInvariant();
             
                soundDefinitionsResourceCurrent.Value = (ext == "sdefs");
                audioEventResourceCurrent.Value = (ext == "wwiseevent");
            }
            else
            {
                // With zero or several resources selected, both type conditions are cleared so
                // that stale values cannot keep actions enabled.
                soundDefinitionsResourceCurrent.Value = false;
                audioEventResourceCurrent.Value = false;
            }
        }
        
        private void SoundService_EditSoundDefinitions(Action a)
        {
            // The selection is checked again here because the selection can change after the
            // action's condition was evaluated.
            if (!resourceActionsService.SelectedResources.IsSingle()) return;

            // The editor must exist before SetEditResource is called on the field below.
            // Activating the dock window afterwards shows the resource that has already been
            // loaded.
            EnsureSoundDefinitionsEditorIsCreated();

            var id = GetSourceResource(resourceActionsService.SelectedResources.Single());
            soundDefinitionsEditor.SetEditResource(id);
            ShowSoundDefinitionsEditor(null);
        }

        private void SoundService_PreviewAudioEvent(Action a)
        {
            if (!resourceActionsService.SelectedResources.IsSingle()) return;
            // The flag is raised before the engine call, so the stop action is available as soon
            // as the preview starts.
            previewingAudioEvent.Value = true;
            var id = resourceActionsService.SelectedResources.Single();
            // The selected event ID is turned into the derived bank ID for the pc platform, and
            // that ID is what the engine previews.
            id = id.CreateDerivedResourceID("wwisebank", "", "pc");
            engineService.PreviewAudioEvent(id);
        }

        private void SoundService_StopPreviewAudioEvent(Action a)
        {
            previewingAudioEvent.Value = false;
            engineService.StopPreviewAudioEvent();
        }

        #endregion

        #region ISoundService Members

        public bool IsRalbetroBankID(ResourceID id)
        {
            // A null ID returns false, and the extension comparison ignores case.
            if (id == null) return false;
            return (id.Extension.ToLowerInvariant() == "wwisebank");
        }

        public bool IsAmbience(Entity ent)
        {
            // An entity without an entity type is treated as not being an ambience element.
            if (ent == null || ent.EntityType == null)
                return false;

            return ent.EntityType.SupportedTypes.Contains("ISoundAmbienceElement");
        }

        public bool IsElementInAmbienceGroup(Entity entity, Entity parent)
        {
            if (entity == null
                    || parent == null)
                return false;

            // Both conditions must hold: the child must support ISoundAmbienceElement and the
            // parent must support ISoundAmbienceGroup. A null on either side gives false.
            return (entity.SupportsType("ISoundAmbienceElement") && parent.SupportsType("ISoundAmbienceGroup"));
        }

        public void OnNewRalbetroBankSelected(ResourceID id, bool bOpenNewWindow)
        {
        }

        public void OnNewPhysicsImpactMatrixSelected(Entity entity, bool bOpenNewWindow)
        {
            // Creates the editor if needed so that its Visible state can be read.
            EnsureSoundPhysicsImpactMatrixWindowIsCreated();
            if (!soundPhysicsImpactMatrixWindow.Visible)
            {
                // A hidden editor is made visible and its dock window activated only when the
                // caller asks for a new window. Otherwise it stays hidden and the entity is
                // dropped.
                if (bOpenNewWindow)
                {
                    soundPhysicsImpactMatrixWindow.Visible = true;
                    ShowSoundPhysicsImpactMatrixEditor(null);
                }
            }

            if (soundPhysicsImpactMatrixWindow.Visible)
            {
                // Reached whenever the editor is visible, whether it was already open or was just
                // opened above.
                soundPhysicsImpactMatrixWindow.SetEntity(entity);
            }
                
        }

        #endregion

        #region Local Functions

        private SoundPhysicsImpactMatrixEditor EnsureSoundPhysicsImpactMatrixWindowIsCreated()
        {
            if (soundPhysicsImpactMatrixWindow == null)
            {
                soundPhysicsImpactMatrixWindow = new SoundPhysicsImpactMatrixEditor();
                // A new editor starts with no entity until a selection supplies one.
                soundPhysicsImpactMatrixWindow.SetEntity(null);
            }

            return soundPhysicsImpactMatrixWindow;
        }

        private SoundDefinitionsEditor EnsureSoundDefinitionsEditorIsCreated()
        {
            if (soundDefinitionsEditor == null)
            {
                soundDefinitionsEditor = new SoundDefinitionsEditor();
            }

            return soundDefinitionsEditor;
        }

        private void ShowSoundDefinitionsEditor(Action a)
        {
            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            panelService.ActivateDockWindow("DockKey_SoundDefinitionsEditor");
        }

        private void ShowSoundPhysicsImpactMatrixEditor(Action a)
        {
            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            panelService.ActivateDockWindow("DockKey_SoundPhysicsImpactMatrixEditor");
        }

        #region Output Recording

        private void StartSoundOutputRecording(Action a)
        {
            // The file is placed in the folder that assembly:/Sound maps to. Its name carries a
            // timestamp in yyyy-MM-dd HH_mm_ss form; underscores replace colons, which Windows
            // file names do not allow.
            recordFileName = Path.Combine(Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/Sound")),
                string.Format("Recorded-Sound-{0:yyyy-MM-dd HH_mm_ss}.wav", DateTime.Now));
            engineService.StartSoundRecording(recordFileName);
        }

        private void StopSoundOutputRecording(Action a)
        {
            engineService.StopSoundRecording();

            // recordFileName stays null until a recording has been started, so Explorer is not
            // opened before the first recording. Explorer is Windows' own: elsewhere the
            // recording's folder opens the way a bug's page does.
            if (!string.IsNullOrEmpty(recordFileName))
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    ConnectionHtml.LaunchUrl(Path.GetDirectoryName(recordFileName));
                else
                    System.Diagnostics.Process.Start("explorer.exe", string.Format("/select,{0}", recordFileName));
            }
        }
        #endregion

        private static ResourceID GetSourceResource(ResourceID resourceID)
        {
            // The first type of the ID is taken. If it is derived, its source ID is returned;
            // otherwise the first type itself is returned.
            var first = AspectUtil.GetFirstType(resourceID);

            //if it's derived then return the actual source.
            if (first.IsDerived) return first.SourceResourceID;

            return first;
        }

        #endregion
    }
}
