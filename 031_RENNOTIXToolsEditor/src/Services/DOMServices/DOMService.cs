/*
 * Exposes the editor's active document and scene to plugins as an IDOMService. It re-raises
 * workspace document events under its own event names and forwards view operations to the main
 * application form. The constructor subscribes five workspace handlers, and Shutdown removes the
 * same five and clears the workspace reference, so after Shutdown any member that reads the
 * workspace throws. The entity visibility and editor state events keep no subscribers here; their
 * accessors attach subscribers straight to the form. GetPluginDescriptor registers the service and
 * names Shutdown as the method to call when it is shut down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Tools.Editor.Services.DOMServices
{
    /// <summary>
    /// interface implementation for DOM/document related services
    /// </summary>
    public class DOMService : IDOMService, IPlugin
    {
        /// <summary>
        /// Raised from the workspace's CurrentDocumentClosing event, so subscribers hear of the
        /// change before the current document goes away, not after it.
        /// </summary>
        public event Action CurrentDocumentChanging;
        public event DocumentLoadedHandler MainSceneLoaded;
        public event CurrentDocumentChangedHandler CurrentDocumentChanged;
        public event SceneChangedHandler SceneChanged;
        public event SceneSavedHandler SceneSaved;
        /// <summary>
        /// There is no backing field; each add or remove goes to whichever main application form
        /// the MainForm helper returns at that moment.
        /// </summary>
        public event EventHandler EntityVisibilityChanged
        {
            add { MainForm.EntityVisibilityChanged += value; }
            remove { MainForm.EntityVisibilityChanged -= value; }
        }
        public event EditorStateChangedHandler EditorStateChanged
        {
            add { MainForm.EditorStateChanged += value; }
            remove { MainForm.EditorStateChanged -= value; }
        }
        private Workspace.Workspace m_workspace;

        /// <summary>
        /// constructor
        /// </summary>
        public DOMService( Workspace.Workspace workspace )
        {
            m_workspace = workspace;

            // Each handler is wrapped in a new delegate; the matching removals in Shutdown still
            // detach them because delegates compare equal by target and method.
            m_workspace.CurrentDocumentChanged += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EntityDocument>(Workspace_CurrentDocumentChanged);
            m_workspace.MainSceneLoaded += new RENNOTIX.Editor.Services.DocumentLoadedHandler(Workspace_MainSceneLoaded);
            m_workspace.DocumentChanged += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EntityDocument>(Workspace_DocumentChanged);
            m_workspace.DocumentSaved += new Workspace.Workspace.DocumentSavedHandler(Workspace_DocumentSaved);
            m_workspace.CurrentDocumentClosing += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(Workspace_CurrentDocumentClosing);
        }

        /// <summary>
        /// shutdown
        /// </summary>
        public void Shutdown()
        {
            m_workspace.CurrentDocumentChanged -= new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EntityDocument>(Workspace_CurrentDocumentChanged);
            m_workspace.MainSceneLoaded -= new RENNOTIX.Editor.Services.DocumentLoadedHandler(Workspace_MainSceneLoaded);
            m_workspace.DocumentChanged -= new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EntityDocument>(Workspace_DocumentChanged);
            m_workspace.DocumentSaved -= new Workspace.Workspace.DocumentSavedHandler(Workspace_DocumentSaved);
            m_workspace.CurrentDocumentClosing -= new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(Workspace_CurrentDocumentClosing);

            // After this, members that read the workspace, such as CurrentScene or
            // GetAllEntitiesSupporting, throw NullReferenceException.
            m_workspace = null;
        }

        #region methods & properties
        /// <summary>
        /// CurrentScene and CurrentSceneResourceID return null when no document is open, while
        /// CurrentScopePath reads the current resync manager with no null check.
        /// </summary>
        public Scene CurrentScene { get { return m_workspace.CurrentDocument != null ? m_workspace.CurrentDocument.SceneEntity : null; } }
        public IEntityDocument CurrentDocument { get { return m_workspace.CurrentDocument; } }
        public List<ulong> CurrentScopePath { get { return m_workspace.CurrentResyncManager.ScopePath; } }
        public ResourceID CurrentSceneResourceID { get { return m_workspace.CurrentDocument != null ? m_workspace.CurrentDocument.MainResource : null; } }
        public bool DisplayHidden
        {
            get { return MainForm.DisplayHidden; }
            set { MainForm.DisplayHidden = value; }
        }
        public bool SelectionLocked
        {
            get { return MainForm.SelectionLocked; }
            set { MainForm.SelectionLocked = value; }
        }

        public void ZoomToSelected()
        {
            MainForm.ZoomToSelected();
        }

        public void MoveCameraToEntities(ReadOnlyCollection<EntityReference> entities)
        {
            MainForm.MoveCameraToEntities(entities);
        }

        public void MakeSceneOffline()
        {
            // Requires an open document; there is no null check on CurrentDocument here.
            m_workspace.CurrentDocument.MakeSceneOffline();
        }

        public void FindInGraphView(RENNOTIX.Tools.Editor.Model.Entity entity)
        {
            // make sure, we have a loaded scene and graph view
            if (CurrentScene != null)
            {
                // An entity without a parent is ignored, because the next step sets the graph
                // context to that parent.
                if ((entity == null) || (entity.Parent == null))
                    return;

                // The context is set to the entity's parent first; only then does the graph view
                // zoom to the entity itself and take focus.
                RENNOTIX.Editor.EntityCommands.CoreEntityCommands.SetContextEntity(entity.Parent);
                MainForm.MainApplicationForm.GraphView.ZoomToEntity(entity);
                MainForm.MainApplicationForm.GraphView.ActivateAndFocus();

            }
        }

        public void SetGraphViewContext(RENNOTIX.Tools.Editor.Model.Entity entity)
        {
            RENNOTIX.Editor.EntityCommands.CoreEntityCommands.SetContextEntity(entity);
        }

        public void ShowEntityJumpList(IEnumerable<EntityReference> references)
        {
            MainForm.MainApplicationForm.GraphView.ShowEntityJumpList(references);
        }

        public IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> GetAllEntitiesSupporting(string typeName)
        {
            // This is an iterator, so the document check and the scan run when the caller
            // enumerates, not when the method is called. With no document or scene the sequence is
            // empty; otherwise every entity in the scene, at any depth, whose SupportedTypes
            // contains typeName is yielded, in the order AllEntitiesRecursive gives.
            if (m_workspace.CurrentDocument != null && m_workspace.CurrentDocument.SceneEntity != null)
            {
                foreach (RENNOTIX.Tools.Editor.Model.Entity entity in m_workspace.CurrentDocument.SceneEntity.AllEntitiesRecursive)
                {
                    if (entity.SupportedTypes.Contains(typeName))
                        yield return entity;
                }
            }
        }

        public bool IsEntityVisible(RENNOTIX.Tools.Editor.Model.Entity entity)
        {
            return MainForm.IsEntityVisible(entity);
        }

        public PluginServiceDescriptor GetPluginDescriptor()
        {
            // The descriptor is keyed by IDOMService. ShutdownMethod is looked up by reflection on
            // the literal name "Shutdown", so renaming that method makes GetMethod return null.
            return new PluginServiceDescriptor(ServiceIdentifier.Of<IDOMService>(), this)
            {
                ShutdownMethod = GetType().GetMethod("Shutdown"),
                Description = "Access to the active scene"
            };
        }
        #endregion
        #region private methods
        private void Workspace_CurrentDocumentClosing()
        {
            // With no subscribers the null check makes this a no-op; the same pattern guards each
            // relayed event below.
            if (CurrentDocumentChanging != null)
                CurrentDocumentChanging();
        }

        /// <summary>
        /// event handler routing to our "external" load notification delegate
        /// </summary>
        void Workspace_MainSceneLoaded( string fileName, bool inRecoveryMode )
        {
            if (MainSceneLoaded != null)
                MainSceneLoaded(fileName, inRecoveryMode);
        }

        /// <summary>
        /// event handler routing to our "external" CurrentDocumentChanged notification delegate
        /// </summary>
        void Workspace_CurrentDocumentChanged(EntityDocument newCurrentdocument)
        {
            if (CurrentDocumentChanged != null)
                CurrentDocumentChanged(newCurrentdocument);
        }

        /// <summary>
        /// event handler routing to our "external" DocumentChanged notification delegate
        /// </summary>
        void Workspace_DocumentChanged(EntityDocument currentDocument)
        {
            if (SceneChanged != null)
            {
                // Subscribers receive the changed document's scene entity, or null when the
                // workspace reports no document.
                if (currentDocument != null)
                    SceneChanged(currentDocument.SceneEntity);
                else
                    SceneChanged(null);
            }
        }

        /// <summary>
        /// event handler routing to our "external" DocumentSaved notification delegate
        /// </summary>
        void Workspace_DocumentSaved(Editor.Model.Scene scene, ResourceID newResourceId, ResourceID oldResourceId, IEnumerable<ResourceID> filesSaved)
        {
            if (SceneSaved != null)
            {
                // The list of saved files supplied by the workspace is not passed on; SceneSaved
                // only receives the scene and the new and old resource ids.
                SceneSaved(scene, newResourceId, oldResourceId);
            }
        }

        // Helpers
        private MainForm MainForm
        {
            // Reads the static MainApplicationForm on every access, so all forwarding members act
            // on whichever form is current when they are called.
            get { return MainForm.MainApplicationForm; }
        }
        #endregion
    }
}
