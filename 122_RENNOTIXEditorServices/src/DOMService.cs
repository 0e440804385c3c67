/*
 * Declares the plugin contract for the editor's document model: the current scene, entity document
 * and scope path, visibility and selection-lock flags, and requests such as zooming, moving the
 * camera and focusing the graph view. Changes are announced through the events, whose signatures
 * are the delegates declared first; TransactionDelegate is the type of IEntityDocument's root
 * transaction events.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Editor.Services
{
    public delegate void TransactionDelegate(IEntityDocument document);
    public delegate void SceneChangedHandler(Scene currentScene);
    public delegate void DocumentLoadedHandler(string filename, bool recoveryMode);
    public delegate void CurrentDocumentChangedHandler          (IEntityDocument newCurrentDocument);
    public delegate void SceneSavedHandler(Scene scene, ResourceID currentResource, ResourceID originalResource);
    /// <summary>
    /// State changes are reported by name with an object value, so a subscriber matches on the
    /// string and casts the value.
    /// </summary>
    public delegate void EditorStateChangedHandler(string state, object newValue);

    public interface IDOMService : IPlugin
    {
        /// <summary>
        /// Takes no arguments, unlike CurrentDocumentChanged, which passes the new document.
        /// </summary>
        event Action CurrentDocumentChanging;
        event DocumentLoadedHandler MainSceneLoaded;
        event CurrentDocumentChangedHandler CurrentDocumentChanged;
        event SceneChangedHandler SceneChanged;
        event SceneSavedHandler SceneSaved;

        Scene CurrentScene                          { get; }
        IEntityDocument CurrentDocument             { get; }
        List<ulong> CurrentScopePath                { get; }

        ResourceID CurrentSceneResourceID{get;}
        void MakeSceneOffline();

        IEnumerable<Entity> GetAllEntitiesSupporting(string interfaceName);

		event EventHandler EntityVisibilityChanged;
        bool DisplayHidden  { get; set; }
        
        event EditorStateChangedHandler EditorStateChanged;
        bool SelectionLocked { get; set; }

        void ZoomToSelected();
        void MoveCameraToEntities(System.Collections.ObjectModel.ReadOnlyCollection<EntityReference> entities);
        void FindInGraphView(Entity entity);
        void SetGraphViewContext(Entity entity);
        void ShowEntityJumpList(IEnumerable<EntityReference> references);

        bool IsEntityVisible(Entity entity);
    }
}
