/*
 * Builds the shader editor's action group and sends each action to a static handler that works on
 * a graph binder, the editor window and two property grids. Initialize must run first, because it
 * stores those objects in static fields that every handler reads. Edit handlers turn the binder's
 * selected elements into INode lists and run changes as commands through CommandManager, which is
 * what undo and redo replay. File handlers create, open and save documents, converting between
 * disk paths and ResourceIDs through ResourceDatabase.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
	public static class ShaderEditorActions
	{
		/// <summary>
		/// Pairs of description and pattern; FilterIndex 1 is one-based, so the dialogs start on
		/// the *.materialclass entry.
		/// </summary>
		public const string FILE_DIALOG_FILTER = "Entity files (*.materialclass)|*.materialclass|All files (*.*)|*.*";

        static MaterialClassEditor shaderEditorWindow;
		static GraphBinder binder;

        static NodePropertyGrid vertexShaderPropertyGrid;
        static NodePropertyGrid pixelShaderPropertyGrid;

		/// <summary>
		/// Calling this again replaces the stored references and builds a new Actions group in
		/// place of the old one.
		/// </summary>
		public static void Initialize(MaterialClassEditor shaderEditorWindow, GraphBinder binder, NodePropertyGrid vertexShaderPropertyGrid, NodePropertyGrid pixelShaderPropertyGrid)
		{
			ShaderEditorActions.binder = binder;
            ShaderEditorActions.shaderEditorWindow = shaderEditorWindow;
            ShaderEditorActions.vertexShaderPropertyGrid = vertexShaderPropertyGrid;
            ShaderEditorActions.pixelShaderPropertyGrid = pixelShaderPropertyGrid;
			CreateActions();
		}

		public static ActionGroup Actions { get; private set; }

		static void CreateActions()
		{
			// Each action below receives this group in its constructor, with its executor as the
			// last argument.
			Actions = new ActionGroup("ShaderEditor", "Shader Editor");

			// Edit operations
			DelegateAction delete = new DelegateAction("ShaderEditor.Delete", "Delete", Actions,
											   null, DeleteActionExecutor);
			delete.Shortcut = Keys.Delete;

			DelegateAction copy = new DelegateAction("ShaderEditor.Copy", "Copy", Actions,
											   null, CopyActionExecutor);
			copy.Shortcut = Keys.Control | Keys.C;

			DelegateAction paste = new DelegateAction("ShaderEditor.Paste", "Paste", Actions,
											   null, PasteActionExecutor);
			paste.Shortcut = Keys.Control | Keys.V;

			DelegateAction cut = new DelegateAction("ShaderEditor.Cut", "Cut", Actions,
											   null, CutActionExecutor);
			cut.Shortcut = Keys.Control | Keys.X;

			DelegateAction undo = new DelegateAction("ShaderEditor.Undo", "Undo", Actions,
											   null, UndoActionExecutor);
			undo.Shortcut = Keys.Control | Keys.Z;

			DelegateAction redo = new DelegateAction("ShaderEditor.Redo", "Redo", Actions,
											   null, RedoActionExecutor);
			redo.Shortcut = Keys.Control | Keys.Y;

			//File operations
			DelegateAction newFile = new DelegateAction("ShaderEditor.New", "New", Actions,
											   null, NewActionExecutor);
			newFile.Shortcut = Keys.Control | Keys.N;

			DelegateAction open = new DelegateAction("ShaderEditor.Open", "Open", Actions,
											   null, OpenActionExecutor);
			open.Shortcut = Keys.Control | Keys.O;

			DelegateAction save = new DelegateAction("ShaderEditor.Save", "Save", Actions,
											   null, SaveActionExecutor);
			save.Shortcut = Keys.Control | Keys.S;

			// Unlike the other actions, SaveAs gets no keyboard shortcut.
			DelegateAction saveAs = new DelegateAction("ShaderEditor.SaveAs", "SaveAs", Actions,
											   null, SaveAsActionExecutor);
			
		}

		#region Edit operations
		static void DeleteActionExecutor(Action a)
		{
			// Each selected element's Tag is cast to INode, so the cast fails for any other Tag;
			// nodes that are not deletable are skipped, and the selection is cleared even when
			// nothing was deleted.
			var selectedNodes = binder.SelectedElements.Where(element => ((INode)element.Tag).IsDeletable).Select(element => (INode)element.Tag).ToList();
			if (selectedNodes.Count > 0)
			{
				var delete = new DeleteNodes(binder, selectedNodes, shaderEditorWindow.GetActivePaneShaderType());
				CommandManager.ExecuteCommand(delete);
			}
			binder.SelectedElements.Clear();
		}
		static void CopyActionExecutor(Action a)
		{
			// Copy only serialises the copyable nodes to clipboard text and runs no command,
			// because the document itself does not change.
			var selectedNodes = binder.SelectedElements.Where(element => ((INode)element.Tag).IsCopyable()).Select(element => (INode)element.Tag).ToList();
			if (selectedNodes.Count > 0)
			{
				var copyData = new NodeCopyPasteData(selectedNodes);
				ClipboardUtil.SafeSetText(binder.Graph, copyData.ToString());
			}
		}
		static void PasteActionExecutor(Action a)
		{
            // The binder is asked first, so a paste command is only built and executed when
            // pasting is possible.
            if (PasteNodes.CanPaste(binder))
            {
                var paste = new PasteNodes(binder, shaderEditorWindow.GetActivePaneShaderType());
                CommandManager.ExecuteCommand(paste);
            }
		}
		static void CutActionExecutor(Action a)
		{
			// Cut filters on IsCopyable rather than IsDeletable, and unlike delete it leaves the
			// selection as it is.
			var selectedNodes = binder.SelectedElements.Where(element => ((INode)element.Tag).IsCopyable()).Select(element => (INode)element.Tag).ToList();
			if (selectedNodes.Count > 0)
			{
                var cut = new CutNodes(binder, selectedNodes, shaderEditorWindow.GetActivePaneShaderType());
                CommandManager.ExecuteCommand(cut);
			}
		}
		static void UndoActionExecutor(Action a)
		{
			// Both grids are refreshed because the undone command may have changed values they are
			// showing; nothing happens when the undo stack is empty.
			if (CommandManager.CanUndo)
			{
				CommandManager.Undo();
                vertexShaderPropertyGrid.ForceUpdate();
                pixelShaderPropertyGrid.ForceUpdate();
			}
		}
		static void RedoActionExecutor(Action a)
		{
			if (CommandManager.CanRedo)
			{
				CommandManager.Redo();
                vertexShaderPropertyGrid.ForceUpdate();
                pixelShaderPropertyGrid.ForceUpdate();
			}
		}
		#endregion

		#region File operations
		private static void NewActionExecutor(Action a)
		{
			// The user is only asked when there are unsaved changes; any answer other than Yes
			// keeps the current document.
			if (shaderEditorWindow.Document.Modified)
			{
				DialogResult res = MessageBox.Show("You have unsaved changes to the currently open document. Are you sure you want to go ahead and discard these?"
					, "Warning: Unsaved Changes"
					, MessageBoxButtons.YesNo);

				if (res != DialogResult.Yes)
					return;
			}
            shaderEditorWindow.Document = binder.NewDocument();
            shaderEditorWindow.Text = "Unnamed shader";

            // Passing null empties both grids, since the nodes they showed belong to the discarded
            // document.
            vertexShaderPropertyGrid.SelectionChanged(null);
            pixelShaderPropertyGrid.SelectionChanged(null);
		}

        private static void OpenActionExecutor(Action a)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = FILE_DIALOG_FILTER;
            openFileDialog.FilterIndex = 1;
            openFileDialog.InitialDirectory = getFilePath();
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;

            // Maps the chosen disk path to a resource ID in the project's resource database.
            ResourceID path = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(openFileDialog.FileName);

            // Per the message shown, an ID whose text starts with "file" is treated as lying
            // outside the project, and it is not opened.
            if (path.ToString().StartsWith("file"))
            {
                MessageBox.Show("File is not located within the project.");
                return;
            }

            shaderEditorWindow.OpenDocument(path);
        }

		private static void SaveActionExecutor(Action a)
		{
			// A null FileID means the document has never been given a location, so the save is
			// routed through the dialog instead.
			if (shaderEditorWindow.Document.FileID == null)
			{
				// no file has been opened, use save as instead
				SaveAsActionExecutor(a);
				return;
			}

			// The document's own Save comes first, then the window writes it out to disk.
			shaderEditorWindow.Document.Save();
            shaderEditorWindow.WriteDocumentToDisk(shaderEditorWindow.Document);
		}
		private static void SaveAsActionExecutor(Action a)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = FILE_DIALOG_FILTER;
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.InitialDirectory = getFilePath();

			// The dialog is shown again until a name passes both checks; cancelling returns
			// without touching the document. For example, C:\My Shaders\a.materialclass is
			// rejected because its full path contains a space.
			while (true)
			{
				if (saveFileDialog.ShowDialog() != DialogResult.OK)
					return;

				if (Path.GetFullPath(saveFileDialog.FileName).Contains(" "))
				{
					MessageBox.Show("No spaces in file path please.\nPlease enter a different path", "Invalid file name", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					continue;
				}
				else if (!ResourceDatabase.IsValidResourceName(Path.GetFileNameWithoutExtension(saveFileDialog.FileName)))
				{
					MessageBox.Show("Illegal character in file name\nPlease enter a different name", "Invalid file name", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					continue;
				}

				break;
			}

			ResourceID path = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(saveFileDialog.FileName);

			// Before the path is stored and written, the source control service is asked to bring
			// the resource under source control, with a question prompt for the user.
			ISourceControlService source = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
			bool didUpdate;

			source.TryEnsureResourceUnderSourceControl(path, "Do you wish to add the file to source control?", out didUpdate);

			// Setting FileID here lets later Save calls skip the dialog.
			shaderEditorWindow.Document.FileID = path;

			shaderEditorWindow.Document.Save();
            shaderEditorWindow.WriteDocumentToDisk(shaderEditorWindow.Document);
		}

		private static string getFilePath()
		{
			ResourceID id = shaderEditorWindow.Document.FileID;
			// The default start folder is the disk path of the "assembly:/" resource root.
			string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/"));

			// A document with a non-empty FileID opens the dialogs in that file's own folder
			// instead.
			if (id != null && !id.IsEmpty)
			{
				path = Path.GetDirectoryName(Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(id));
			}

			return path;
		}
		#endregion
	}
}
