/*
 * Registers the editor's File menu and main toolbar entries and binds each one to a callback that
 * forwards to the workspace, the main form, the source control service or the backup recovery.
 * Initialize builds the check-out condition first, because CreateActions hands that condition to
 * the check-out action. It then builds the toolbars, which add actions by the string IDs
 * CreateActions defined. Recent-file entries are a fixed pool of disabled, hidden actions that
 * InitializeRecentFilesActions creates once; UpdateRecentFilesActions later fills their labels and
 * tags and disables the leftover slots. The check-out condition and the check-out callback pick
 * entities by the same rule: the selected entities, or the whole scene when nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.ActionBindings
{
    using Workspace = RENNOTIX.Tools.Editor.Workspace.Workspace;

    public static class FileActions
    {
        /// <summary>
        /// Null until CreateConditions runs; CreateActions passes it to the check-out action, so
        /// conditions have to be created before actions.
        /// </summary>
        private static SelectionCondition canCheckOutSelectedEntities;
        /// <summary>
        /// Fixed-size pool whose length is the maxCount given at initialization;
        /// UpdateRecentFilesActions indexes straight into it.
        /// </summary>
        private static ActionSystem.Action[] recentFileActions;

        public static void Initialize()
        {
            CreateConditions();
            CreateActions();
            CreateToolbars();
        }

        public static void InitializeRecentFilesActions(int maxCount, OpenRecentFileHandler handler)
        {
            G2Debug.Assert(recentFileActions == null, "RecentFileActions can be initialized only once");
            recentFileActions = new ActionSystem.Action[maxCount];
            for (int i = 0; i < maxCount; ++i)
            {
                // The label is replaced by UpdateRecentFilesActions, and the callback passes the
                // action's Tag to the handler as the file path. The group ID names the "Open
                // Recent" submenu built in CreateActions.
                recentFileActions[i] = new DelegateAction($"File.RecentFile-{i}", "<file path comes here>", "File.RecentFilesGroup", false, null, a => handler(a.Tag as string))
                {
                    Enabled = false,
                    HideWhenDisabled = true
                };
            }
        }

        public static void UpdateRecentFilesActions(RecentFilesCollection recentFiles)
        {
            // The first loop indexes the pool directly, so the collection must hold no more files
            // than the pool has actions.
            var fileNames = recentFiles.Files.ToList();
            for (int i = 0; i < fileNames.Count; ++i)
            {
                var action = recentFileActions[i];
                // Only the first nine entries get a numeric access key: i=0 gives "&1 path" and
                // i=8 gives "&9 path", while i=9 and later show the bare path.
                action.DisplayName = string.Format(i < 9 ? "&{0} {1}" : "{1}", (i + 1), fileNames[i]);
                action.Enabled = true;
                action.Tag = fileNames[i];
            }
            // Unused slots are disabled, which hides them through HideWhenDisabled, and their Tag
            // is cleared so they no longer carry an older path.
            for (int i = fileNames.Count; i < recentFileActions.Length; ++i)
            {
                recentFileActions[i].Enabled = false;
                recentFileActions[i].Tag = null;
            }
        }

        #region Conditions

        private static void CreateConditions()
        {
            // Evaluated against a scene, using the same selection-or-scene rule as the check-out
            // callback.
            canCheckOutSelectedEntities =
                new SourceControlCondition("CanCheckOutSelectedEntities",
                    scene => CanCheckOutEntities(GetEntitiesToCheckOut(scene)));
        }

        #endregion
        #region Actions

        private static void CreateActions()
        {
            // Groups name their parent either by string ID ("MainMenu", "File") or by passing the
            // parent group object.
            ActionGroup fileMenu = new ActionGroup("File", "&File", "MainMenu")
            {
                IsSubMenu = true
            };

            ActionGroup openGroup = new ActionGroup("File.OpenGroup", "", "File")
            {
                IsSeparated = true
            };

            var actionFileNew = new DelegateAction("File.New", "&New", openGroup, null, CreateNewDocument);
            actionFileNew.Image = EditorActionImages.New;
            actionFileNew.Shortcuts = new[] { Keys.Control | Keys.N, Keys.F23 };

            var actionFileOpen = new DelegateAction("File.Open", "&Open", openGroup, null, OpenDocument);
            actionFileOpen.Image = EditorActionImages.Open;
            actionFileOpen.UsingEllipses = true;
            actionFileOpen.Shortcuts = new[] { Keys.Control | Keys.O, Keys.F24 };

            ActionGroup saveGroup = new ActionGroup("File.SaveGroup", "", "File")
            {
                IsSeparated = true
            };

            var actionFileSave = new DelegateAction("File.Save", "Save All", saveGroup, null, SaveDocument);
            actionFileSave.Image = EditorActionImages.Save;
            actionFileSave.Shortcut = Keys.Control | Keys.S;

            var actionFileSaveAsScene = new DelegateAction("File.SaveAsScene", "Save &As Scene", saveGroup, null, SaveDocumentAsScene);
            actionFileSaveAsScene.UsingEllipses = true;
            actionFileSaveAsScene.Image = EditorActionImages.SaveAsScene;
            actionFileSaveAsScene.Shortcut = Keys.None;

            var actionFileSaveAsTemplate = new DelegateAction("File.SaveAsTemplate", "Save As &Template", saveGroup, null, SaveDocumentAsTemplate);
            actionFileSaveAsTemplate.UsingEllipses = true;
            actionFileSaveAsTemplate.Image = EditorActionImages.SaveAsTemplate;
            actionFileSaveAsTemplate.Shortcut = Keys.None;

            // The recent-file actions attach to this submenu through its ID
            // "File.RecentFilesGroup".
            var actionGroupRecentFilesGroup = new ActionGroup("File.RecentFilesGroup", "Open &Recent", openGroup)
            {
                IsSubMenu = true
            };

            ActionGroup sourceControlGroup = new ActionGroup("File.SourceControlGroup", "", fileMenu)
            {
                IsSeparated = true
            };

            // Enabled only while canCheckOutSelectedEntities holds for the current scene.
            DelegateAction actionFileCheckOutEntities = 
                new DelegateAction("File.CheckOutEntities", "Check Out", sourceControlGroup, canCheckOutSelectedEntities, CheckOutEntities)
                {
                    Description = Tools.Editor.Properties.Settings.Default.ToolTip_CheckOut
                };

            ActionGroup settingsGroup = new ActionGroup("SettingsGroup", "", fileMenu)
            {
                IsSeparated = true
            };

            ActionGroup fileRepairGroup = new ActionGroup("G2RecoveryGroup", "G2 Recovery", fileMenu)
            {
                IsSeparated = true,
                IsSubMenu = true
            };

            // The constructor is enough to register it under its group; no reference is kept.
            new DelegateAction("File.ClearBackupArchive", "Clear Backup Archive", fileRepairGroup, null, ClearBackupArchive);

            DelegateAction actionFileExit = new DelegateAction("File.Exit", "E&xit", fileMenu, null, ExitApp);
            actionFileExit.Shortcut = Keys.Alt | Keys.F4;
        }        
               
        private static void CreateToolbars()
        {
            // Main - File group

            ActionGroup fileNewToolbarGroup = new ActionGroup("File.newToolbar.newGroup", "",
                    new ActionGroup("File.newToolbar", "", "MainToolbar"))
            {
                IsSeparated = true
            };

            // These IDs must match the ones given to the actions in CreateActions.
            fileNewToolbarGroup.AddAction("File.New");
            fileNewToolbarGroup.AddAction("File.Open");
            fileNewToolbarGroup.AddAction("File.Save");

            ActionGroup sourceControlGroup = new ActionGroup("File.SourceControlToolbar", "", "MainToolbar")
            {
                IsSeparated = true
            };

            sourceControlGroup.AddAction("File.CheckOutEntities");
        }

        #endregion

        #region Action Callbacks

        private static ICollection<Entity> GetEntitiesToCheckOut(Scene scene)
        {
            // If entities are selected, the result is a copy of that selection; if none are
            // selected, it is a one-element array holding the scene itself, which is also an
            // Entity.
            return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Any() ?
                new List<Entity>(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>())
              : new Entity[] { scene };
        }
        private static void CreateNewDocument(ActionSystem.Action action)
        {
            // Playback is stopped before the workspace is asked for a new document.
            MainForm.MainApplicationForm.StopPlaying();
            DisposableSingleton<Workspace>.Instance.TryCreateNewDocument();
        }

        private static void OpenDocument(ActionSystem.Action action)
        {
            DisposableSingleton<Workspace>.Instance.OpenDocument();
        }

        private static void SaveDocument(ActionSystem.Action action)
        {
            DisposableSingleton<Workspace>.Instance.SaveDocument();
        }

        private static void SaveDocumentAsScene(ActionSystem.Action action)
        {
            DisposableSingleton<Workspace>.Instance.RequestDocumentSaveAs(G2DocumentType.Scene);
        }

        private static void SaveDocumentAsTemplate(ActionSystem.Action action)
        {
            DisposableSingleton<Workspace>.Instance.RequestDocumentSaveAs(G2DocumentType.Template);
        }

        private static void ExitApp(ActionSystem.Action action)
        {
            MainForm.MainApplicationForm.Close();
        }

        private static bool CanCheckOutEntities(ICollection<Entity> entities)
        {
            // True only for a non-empty collection in which at least one entity is read-only and
            // every entity is stored in a resource. For example, two entities, one read-only, both
            // with resources, gives true; if either has ResourceID.Empty, the result is false.
            return entities != null && entities.Count > 0
                ? (entities.Any(entity => entity.IsReadOnly)
                && entities.All(entity => entity.StoredInResource != ResourceID.Empty))
                : false;
        }

        private static void CheckOutEntities(ActionSystem.Action a)
        {
            var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // The entity set is rebuilt at click time from the DOM service's current scene.
            InternalCheckOutEntities(GetEntitiesToCheckOut(domService.CurrentScene));
        }

        private static void InternalCheckOutEntities(IEnumerable<Entity> entities)
        {
            // A set holds each resource once, so several entities stored in the same resource
            // produce a single check-out request.
            var resourceIDs = new Set<ResourceID>();
            foreach (var entity in entities)
            {
                resourceIDs.Add(entity.StoredInResource);
            }
            var sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            sourceControlService.TryCheckOutEntityFiles(resourceIDs);
        }

        private static void ClearBackupArchive(ActionSystem.Action a)
        {
            var question = new DialogQuestion("Are you sure you want to clear the backup archive?", "", new string[] { "Yes", "No" }, "No");
            var answer = Dialog.Ask(question);
            // Dialog.Ask returns the index of the chosen button: 0 is "Yes". "No" and any other
            // result leave the archive untouched.
            switch (answer)
            {
                case 0:
                    DisposableSingleton<Workspace>.Instance.FileRecovery.ClearBackupArchive();
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
