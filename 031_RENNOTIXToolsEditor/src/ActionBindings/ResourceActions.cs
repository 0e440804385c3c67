/*
 * Registers the resource context-menu actions (view references, open in 3ds Max or Photoshop, open
 * a scene here or in a new editor process, copy IDs, show in Explorer) on the shared
 * IResourceActionsService. Initialize stores the service, subscribes to its selection-change event
 * and then creates the actions; every handler reads the service field, so Initialize must run
 * first. On each selection change a set of SimpleConditions is recomputed from the lowercase
 * extensions of the selected resources' innermost sources, and those conditions enable the
 * actions, several of which hide when disabled. The static extension tables serve both the
 * conditions and the handlers, so a new file type added there is picked up by both.
 */
using System;
using ClipboardUtil = RENNOTIX.Tools.G2Utility.ClipboardUtil;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Properties;
using RENNOTIX.Tools.Editor.Workspace;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Services;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Tools.Editor.ActionBindings
{
	internal static partial class ResourceActions
	{
		/// <summary>
		/// These expose the private tables as IEnumerable so callers can read them but cannot
		/// replace the arrays.
		/// </summary>
		public static IEnumerable<string> PrimResourceExtensions
		{
			get { return primExtensions; }
		}

		public static IEnumerable<string> EntityFileResourceExtensions
		{
		    // Only the keys are exposed; the values are display labels.
		    get { return entityFileExtensions.Keys; }
		}

		public static IEnumerable<string> G2TextureResourceExtensions
		{
			get { return g2TextureExtensions; }
		}

        public static IEnumerable<string> ImageResourceExtensions
        {
            get { return imageExtensions; }
        }

		public static IEnumerable<string> FxXmlResourceExtensions
		{
			get { return fxXmlExtensions; }
		}

		/// <summary>
		/// All entries are lowercase because every comparison in this file lowercases the resource
		/// extension first.
		/// </summary>
		private static readonly string[] primExtensions = new[] {"prim", "wl2", "weightedprim", "linkedprim" };
		private static readonly string[] g2TextureExtensions = new[] { "texture", "tex" };
		private static readonly string[] fxXmlExtensions = new[] { "fx", "xml" };
        private static readonly string[] imageExtensions = new[] { "png", "dds" };
        /// <summary>
        /// Lookups in this file use only the keys; the whole dictionary is passed as the Tag of the
        /// two new-editor actions.
        /// </summary>
        private static readonly Dictionary<string, string> entityFileExtensions = new Dictionary<string, string>()
        {
                                                                               { "entity", "Scene" },
                                                                               { "template", "Template Scene" },
                                                                               { "entitytemplate", "Template Scene" },
                                                                               { "include", "Include Scene" },
                                                                           };

		private static IResourceActionsService resourceActionsService;

		public static void Initialize()
		{
            // Assigned before subscribing and before CreateActions, since both the event handler
            // and the action setup read this field.
            resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();

		    resourceActionsService.SelectedResourcesChanged += resourceActionsService_SelectedResourcesChanged;
			CreateActions();
		}

        /// <summary>
        /// Written only by the selection-change handler; each action built in CreateActions takes
        /// one of these as its enabling condition.
        /// </summary>
        private static readonly SimpleCondition resourceSelected = new SimpleCondition(null);
        private static readonly SimpleCondition singleResourceSelected = new SimpleCondition(null);
        private static readonly SimpleCondition singlePrimResourceSelected = new SimpleCondition(null);
        private static readonly SimpleCondition singleTextureResourceSelected = new SimpleCondition(null);
        private static readonly SimpleCondition entityFileResourceSelected = new SimpleCondition(null);

        /// <summary>
        /// Sets the conditions from the selected resources, matched by the extension of their
        /// innermost source, as the handlers above match them.
        /// </summary>
        private static void resourceActionsService_SelectedResourcesChanged()
        {
            List<string> extensions = resourceActionsService.SelectedResources
                .Select(x => x.InnermostSourceResourceID.Extension.ToLowerInvariant()).ToList();
            bool single = extensions.Count == 1;
            resourceSelected.Value = extensions.Count > 0;
            singleResourceSelected.Value = single;
            // Counts only matching items, so extra non-prim items do not block it. For example,
            // extensions ["prim", "png"] give single = false, singlePrim = true, singleTexture =
            // true and entityFile = false; ["prim", "wl2"] gives singlePrim = false.
            singlePrimResourceSelected.Value = extensions.Count(primExtensions.Contains) == 1;
            singleTextureResourceSelected.Value = extensions.Count(g2TextureExtensions.Concat(imageExtensions).Contains) == 1;
            entityFileResourceSelected.Value = extensions.Any(entityFileExtensions.ContainsKey);
        }

	    private static DelegateAction openScene;
        private static DelegateAction openSceneInNewEditor;
	    private static DelegateAction openSceneInNewEditorNoEngine;
	    private static void CreateActions()
	    {
            // The handler checks IsSingle again, so it stays correct even if it runs with a
            // selection that does not match the condition.
            DelegateAction viewResourceReferencesAction = new DelegateAction("ResourceActions.ViewResourceReferences", "View Resource References", singleResourceSelected, OnViewResourceReferences);
            resourceActionsService.NavigationResourceActions.AddAction(viewResourceReferencesAction, true);

	        ActionGroup editResourceActionGroup = resourceActionsService.EditResourceActions;

			DelegateAction editIn3DsMaxAction = new DelegateAction("ResourceActions.EditIn3DSMAX", "Open in 3ds Max", singlePrimResourceSelected, OnEditIn3dsMax);
			// Hidden instead of greyed out when the selection holds no single prim, so the menu
			// does not list editors that cannot apply; the Tag records the extensions this action
			// accepts.
			editIn3DsMaxAction.HideWhenDisabled = true;
            editIn3DsMaxAction.Tag = primExtensions;
            editResourceActionGroup.AddAction(editIn3DsMaxAction, true);

			DelegateAction editInPhotoshopAction = new DelegateAction("ResourceActions.EditInPhotoShop", "Open in Photoshop", singleTextureResourceSelected, OnEditInPhotoshop);
			editInPhotoshopAction.HideWhenDisabled = true;
            // Textures and plain images together, the same set used by
            // singleTextureResourceSelected and OnEditInPhotoshop.
            editInPhotoshopAction.Tag = g2TextureExtensions.Concat(imageExtensions);
            editResourceActionGroup.AddAction(editInPhotoshopAction, true);
            
            // The three scene actions share one condition: any entity-file resource in the
            // selection enables them, and SelectSingleEntityFileResourceID resolves several
            // matches with a dialog.
            openScene = new DelegateAction("ResourceActions.OpenScene", "Open Scene", entityFileResourceSelected, OnOpenScene);
            openScene.HideWhenDisabled = true;
            resourceActionsService.EditResourceActions.AddAction(openScene, true);
            
            openSceneInNewEditor = new DelegateAction("ResourceActions.OpenSceneInNewEditor", "Open Scene in New Editor", entityFileResourceSelected, OnOpenSceneInNewEditor);
            openSceneInNewEditor.HideWhenDisabled = true;
            openSceneInNewEditor.Tag = entityFileExtensions;
            resourceActionsService.EditResourceActions.AddAction(openSceneInNewEditor, true);

            openSceneInNewEditorNoEngine = new DelegateAction("ResourceActions.OpenSceneInNewEditorNoEngine", "Open Scene in New Editor without Engine", entityFileResourceSelected, OnOpenSceneInNewEditorNoEngine);
            openSceneInNewEditorNoEngine.HideWhenDisabled = true;
            openSceneInNewEditorNoEngine.Tag = entityFileExtensions;
            resourceActionsService.EditResourceActions.AddAction(openSceneInNewEditorNoEngine, true);

			ActionGroup clipboardResourceActionGroup = resourceActionsService.ClipboardResourceActions;

			// Enabled for any non-empty selection because the handler copies every selected ID.
			DelegateAction copyResourceIDAction = new DelegateAction("ResourceActions.CopyResourceID", "Copy Resource Identifier", resourceSelected, OnCopyResourceID);
			copyResourceIDAction.Image = Resources.copy;
			clipboardResourceActionGroup.AddAction(copyResourceIDAction, true);

			DelegateAction showSourceResourceInExplorerAction = new DelegateAction("ResourceActions.ShowSourceResourceInExplorer", "Show in Explorer", singleResourceSelected, OnShowSourceResourceInExplorer);
			resourceActionsService.NavigationResourceActions.AddAction(showSourceResourceInExplorerAction, true);

			resourceActionsService.EditResourceActions.AddAction("SpecialGroup");
        }


	    private static void OnViewResourceReferences(Action a)
	    {
	        if (!resourceActionsService.SelectedResources.IsSingle())
	            return;

            MainForm mainForm = MainForm.MainApplicationForm;
            mainForm.ShowReferenceView(resourceActionsService.SelectedResources.Single().InnermostSourceResourceID);
	    }



	    /// <summary>
	    /// Filters the innermost sources down to the allowed extensions and goes on only if exactly
	    /// one remains, which mirrors the count == 1 conditions. For example, a prim plus a texture
	    /// with primExtensions edits the prim, while two prims do nothing.
	    /// </summary>
	    private static void EditSelectedNodeResourceExternally(IEnumerable<string> allowedExtensions)
		{
			List<ResourceID> selectedResourceIDs = resourceActionsService.SelectedResources.Select(x => x.InnermostSourceResourceID).ToList();
			List<ResourceID> selectedSupportedResourceIDs = (from x in selectedResourceIDs
			                                                 let extension = x.Extension.ToLowerInvariant()
			                                                 where allowedExtensions.Contains(extension)
			                                                 select x).ToList();

			if (selectedSupportedResourceIDs.Count != 1) return;

			ResourceID editResourceID = selectedSupportedResourceIDs.First().InnermostSourceResourceID;
			ExternalApplications.EditResourceExternally(editResourceID);
		}

		private static void OnEditIn3dsMax(Action a)
		{
			EditSelectedNodeResourceExternally(primExtensions);
		}

		private static void OnEditInPhotoshop(Action a)
		{
			// ToList builds the combined list once, so the Contains checks in the filter do not
			// repeat the concatenation.
			var allowedExtensions = g2TextureExtensions.Concat(imageExtensions).ToList();
			EditSelectedNodeResourceExternally(allowedExtensions);
		}

		private static void OnOpenScene(Action a)
		{
            ResourceID resourceID = SelectSingleEntityFileResourceID();
            if (resourceID == null)
                return;
            // The resource ID is turned into a file path before the workspace opens it as a
            // document.
            string externallyEditableSourcePath = ExternalApplications.GetExternallyEditableSourcePath(resourceID);
            DisposableSingleton<Workspace.Workspace>.Instance.OpenDocumentSafely(externallyEditableSourcePath);
		}

        /// <summary>
        /// Starts a separate editor64.exe from this application's base directory with the scene
        /// path in quotes, so paths with spaces stay one argument. Extra arguments are appended
        /// directly after the closing quote, so they must begin with a space; for scene path S the
        /// no-engine variant passes "\"S\" -ao donotlaunchengineexecutable 1".
        /// </summary>
        private static void OpenSceneInNewEditor(string commandLineArguments = "")
        {
            ResourceID resourceID = SelectSingleEntityFileResourceID();
            if (resourceID == null)
                return;
            string externallyEditableSourcePath = ExternalApplications.GetExternallyEditableSourcePath(resourceID);

            string currentPath = AppDomain.CurrentDomain.BaseDirectory;
            string editorPath = @"editor64.exe";
            Process.Start(currentPath + editorPath, "\"" + externallyEditableSourcePath + "\"" + commandLineArguments);
        }

        private static void OnOpenSceneInNewEditor(Action a)
        {
            OpenSceneInNewEditor();
        }

	    private static void OnOpenSceneInNewEditorNoEngine(Action a)
	    {
            OpenSceneInNewEditor(" -ao donotlaunchengineexecutable 1");
	    }

		/// <summary>
		/// Writes one ID per line, each followed by a line break. Unlike the other handlers, this
		/// uses the selected IDs themselves, not their innermost sources.
		/// </summary>
		private static void OnCopyResourceID(Action a)
		{
			var writer = new StringWriter();

			foreach (ResourceID resourceID in resourceActionsService.SelectedResources)
			{
				writer.WriteLine(resourceID.ToString());
			}

            ClipboardUtil.SafeSetText(MainForm.MainApplicationForm, writer.ToString());
		}

		private static void OnShowSourceResourceInExplorer(Action a)
		{
			if (!resourceActionsService.SelectedResources.IsSingle())
				return;

			ShowResourceInExplorer(resourceActionsService.SelectedResources.Single().InnermostSourceResourceID);
		}

		private static void ShowResourceInExplorer(ResourceID id)
		{
			string filepath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(id);
			ShowPathInExplorer(filepath);
		}

		private static void ShowPathInExplorer(string path)
		{
			try
			{
				// The /select, switch opens the containing folder with the file highlighted rather
				// than opening the file itself.
				Process.Start("explorer.exe", string.Format("/select,{0}", path));
			}
			catch (Win32Exception e)
			{
				Dialog.ShowError(string.Format("Unable to show resource {0} in explorer: {1}", path, e.Message));
			}
		}

        /// <summary>
        /// Collects the innermost sources with entity-file extensions and returns null when there
        /// are none. One match is returned directly; with several, the user picks one and
        /// cancelling returns null. Duplicates are kept, so the same scene reached through two
        /// selected resources is offered twice.
        /// </summary>
        private static ResourceID SelectSingleEntityFileResourceID()
        {
            List<ResourceID> ids = new List<ResourceID>();
            foreach (var resourceID in resourceActionsService.SelectedResources)
            {
                ResourceID innermostSourceResourceID = resourceID.InnermostSourceResourceID;
                if (entityFileExtensions.ContainsKey(innermostSourceResourceID.Extension.ToLowerInvariant()))
                {
                    ids.Add(innermostSourceResourceID);
                }
            }
            if (ids.IsNullOrEmpty())
                return null;

            // Starting value passed by ref to SelectSingleItem; it is returned only after the
            // single match or a confirmed choice has replaced it.
            ResourceID selectedResourceID = new ResourceID();
            if (ids.IsSingle())
            {
                selectedResourceID = ids.Single();
            }
            else
            {
                using (var selectDialog = new RENNOTIX.ToolsBase.Controls.SelectDialog())
                {
                    if (!selectDialog.SelectSingleItem("Select scene to open", ids, null, ref selectedResourceID))
                        return null;
                }
            }
            return selectedResourceID;
        }
    }
}
