/*
 * Shows a loaded ScriptModel as a tree of folders and conversations, and turns tree clicks and
 * context-menu commands into calls on the script model, the view manager and FileManager. Setup
 * builds the whole tree from the script and Teardown clears it; Setup asserts that no script is
 * loaded, so a reload must run Teardown first, as RefreshLoadedScript does. Each node's Tag holds
 * its Folder or ConversationModel, and handlers read treeView.SelectedNode.Tag to find their
 * target. Edits inside template folders are repeated on every template target through
 * ApplyTemplateAction or the SyncTemplate methods. P4IconManager updates the source-control icons
 * when a node expands, when the main form is activated, when the connection status changes and
 * after individual file operations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.WinFormsUI.Docking;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.ViewManager;
using RENNOTIX.Apps.Sweet.SweetDLL.TextEntrySingleLineView;
using System.Linq;
using System.IO;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using System.Text.RegularExpressions;
using System.Globalization;
using RENNOTIX.Apps.Sweet.SweetDLL.TemplateBrowser;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;
using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;
using RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
	/// <summary>
	/// A dockable panel holding a tree view, a language filter combo box and three context menus:
	/// one for folders, one for conversations and one for the script root node.
	/// </summary>
	public class SolutionExplorer: DockContent
	{
		/// <summary>
		/// These icon keys must match the names given to images in treeNodeIcons in
		/// InitializeComponent. GetImageKeyForProjectItem chooses among them, so a new key needs a
		/// matching SetKeyName entry.
		/// </summary>
		private const string FOLDER_ICON_KEY = "Folder";
		private const string TEMPLATE_FOLDER_ICON_KEY = "TemplateFolder";
		private const string REFERENCE_FOLDER_ICON_KEY = "ReferenceFolder";
		private const string CONVERSATION_ICON_KEY = "File";
		private const string TEMPLATE_CONVERSATION_ICON_KEY = "TemplateConversation";
		private const string REFERENCE_CONVERSATION_ICON_KEY = "ReferenceConversation";

		/// <summary>
		/// Receives every request to create, find, rename, reload or remove the views that show a
		/// conversation.
		/// </summary>
		private readonly ViewManager.ViewManager viewManager;
		/// <summary>
		/// Created once per panel, initialised with the script in Setup and shut down in Teardown,
		/// so it serves one loaded script at a time.
		/// </summary>
		private readonly P4IconManager p4IconManager;
		/// <summary>
		/// Set only by CopyConversationContextualFileClick. The paste handler uses it to build its
		/// default "Copy of ..." name, while the conversation data itself is kept on ScriptModel's
		/// static clipboard.
		/// </summary>
		private string clipBoardConvName;
		/// <summary>
		/// Chosen in Setup. Both are null in Loc QA mode, so nodes created while that mode is on
		/// get no context menu at all.
		/// </summary>
		private ContextMenuStrip folderContextMenu;
		private ContextMenuStrip conversationContextMenu;

		/// <summary>
		/// Non-null between Setup and Teardown. Most handlers dereference it without checking, and
		/// RootTreeNode throws while it is null.
		/// </summary>
		public ScriptModel LoadedScript
		{
			get;
			private set;
		}

		/// <summary>
		/// Raised by treeView_DragDrop with the dropped file path as the sender and the original
		/// drag arguments.
		/// </summary>
		public event EventHandler SweetFileDragAndDropped;

		/// <summary>
		/// Nodes[0] is the script node that Setup adds. Every other node lies below it.
		/// </summary>
		public TreeNode RootTreeNode
		{
			get
			{
				if (LoadedScript == null)
					throw new InvalidOperationException("The root node is not available before the instance is set up.");

				return treeView.Nodes[0];
			}
		}

		/// <summary>
		/// The "conversations" node under the script node. FindOrCreateTreeNodeForFolder returns it
		/// for the script's root folder, so it is the parent of every folder and conversation node.
		/// DeleteAllNodes sets it to null, and RefreshAllP4Icons checks for that.
		/// </summary>
		private TreeNode ConversationFolderNode
		{
			get;
			set;
		}
		
		// NOTE: you must not add or remove nodes or edit nodes while enumerating this enumerable!!!
		private IEnumerable<TreeNode> AllTreeNodes
		{
			// Walks the tree breadth first from Nodes[0] and yields nodes lazily. For a root with
			// child "conversations" and grandchildren A and B, the order is root, conversations,
			// A, B. FindTreeNodeForItem stops at the first match, so the rest of the tree is never
			// visited. Reading Nodes[0] on an empty tree throws ArgumentOutOfRangeException.
			get
			{
				Queue<TreeNode> nodesToVisit = new Queue<TreeNode>();
				nodesToVisit.Enqueue(treeView.Nodes[0]);

				while (!EnumerableUtil.IsEmpty(nodesToVisit))
				{
					TreeNode node = nodesToVisit.Dequeue();
					yield return node;

					foreach (var childNode in node.Nodes)
						nodesToVisit.Enqueue(childNode as TreeNode);
				}
			}
		}

		/// <summary>
		/// Subscribes to main-form activation and FileManager connection changes. Both handlers may
		/// fire before Setup or after Teardown, which is why RefreshAllP4Icons returns early when
		/// there is no tree.
		/// </summary>
		public SolutionExplorer(ViewManager.ViewManager theViewManager)
		{
			InitializeComponent();

			// Keeps icons current for nodes as they are shown. ExpandAndUpdateAll unhooks this
			// handler while it expands a whole subtree.
			treeView.AfterExpand += treeView_AfterExpand;

			// keep selection when focus is lost
			treeView.HideSelection = false;

			// Turning off HideSelection keeps the selected node highlighted while focus is in a
			// conversation view.
			this.viewManager = theViewManager;

			this.p4IconManager = new P4IconManager();

			MainForm.mainForm.Activated += RefreshAllP4Icons;
			FileManager.ConnectionStatusChanged += RefreshAllP4Icons;
		}

		/// <summary>
		/// Refreshes icons only for the subtree that was just expanded, not the whole tree.
		/// </summary>
		void treeView_AfterExpand(object sender, TreeViewEventArgs e)
		{
			this.p4IconManager.RefreshIcons(e.Node);
		}
		
		/// <summary>
		/// components owns the ImageList and the three context menus created in
		/// InitializeComponent, so disposing it releases them too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Setup & Teardown

		/// <summary>
		/// Removes every node, optionally resets the language filter, and stops the icon manager.
		/// LoadedScript is cleared in the finally block, so even if a step throws, the next Setup's
		/// "call Teardown first" assertion still holds. RefreshLoadedScript passes false so the
		/// user's current language filter survives a rebuild.
		/// </summary>
		public void Teardown(bool clearLanguageDropDown = true)
		{
			try
			{
				DeleteAllNodes();

				if (clearLanguageDropDown)
				{
					// The handler is detached before the reset. Otherwise setting SelectedIndex to
					// 0 would run ApplyFilter, which rebuilds the tree from the script. Setup
					// attaches the handler again when it repopulates the list.
					languageDropDownList.SelectedIndexChanged -= languageDropDownList_SelectedIndexChanged;
					languageDropDownList.Items.Clear();
					languageDropDownList.Items.Add("<no filter>");
					languageDropDownList.SelectedIndex = 0;
				}

				this.p4IconManager.Shutdown();
			}
			finally
			{
				LoadedScript = null;
			}
		}

		/// <summary>
		/// Builds the tree in a fixed order: the detached conversations node, then folder nodes,
		/// then conversation nodes, then attaching everything under the script node inside
		/// BeginUpdate. After that it starts the icon manager, expands, fills the add-conversation
		/// submenu and sorts. Passing false for populateLanguageDropDown keeps the list and its
		/// selection as they are.
		/// </summary>
		public void Setup(ScriptModel script, bool populateLanguageDropDown = true)
		{
			G2Debug.Assert(LoadedScript == null, "call Teardown first");
			LoadedScript = script;

			if (populateLanguageDropDown)
			{
				languageDropDownList.Items.Clear();
				languageDropDownList.Items.Add("<no filter>");
				// The list shows display names (the Values of SupportedLanguages). ApplyFilter
				// maps the selected name back to its language code, and index 0 always means no
				// filter.
				languageDropDownList.Items.AddRange(script.SupportedLanguages.Values.ToArray());

				languageDropDownList.SelectedIndex = 0;

				// NOTE: we just cleared the items; intermediate calls to SelectedIndexChanged have no meaning!
				languageDropDownList.SelectedIndexChanged += languageDropDownList_SelectedIndexChanged;
			}

			// In Loc QA mode no folder or conversation menu is attached. The menu-driven create,
			// rename and delete paths are therefore unreachable from the tree.
			if (Settings.EnableLocQAMode)
			{
				// NOTE null folderContextMenu means no context menu ==> no functionality
				folderContextMenu = null;
				conversationContextMenu = null;
			}
			else
			{
				folderContextMenu = solExpFolderContextMenu;
				conversationContextMenu = solExpConversationContextMenu;
			}

			// The tree stays hidden while it is rebuilt and is shown again at the end of Setup.
			treeView.Hide();

			if(treeView.Nodes.Count != 0)
				treeView.Nodes.Clear();

			// The script node always has key "*Script*". Its text is the script's
			// RootTreeNodeName, or "Unsaved Script" when the script has no name yet.
			if (string.IsNullOrEmpty(script.Name))
				treeView.Nodes.Add("*Script*", "Unsaved Script");
			else
				treeView.Nodes.Add("*Script*", script.RootTreeNodeName);

			// set the context menu
			treeView.Nodes[0].ImageKey = "SolutionExplorer";
			treeView.Nodes[0].ContextMenuStrip = solExplorerScriptContextMenu;

			// This node is built before it is attached to the tree, so folder and conversation
			// nodes can be hung under it first. Its Tag is the folder found at RootDataPath
			// combined with "conversations".
			ConversationFolderNode = new TreeNode("conversations");
			ConversationFolderNode.ImageKey = FOLDER_ICON_KEY;
			ConversationFolderNode.SelectedImageKey = FOLDER_ICON_KEY;
			ConversationFolderNode.ContextMenuStrip = folderContextMenu;

			string physicalPath = System.IO.Path.Combine(LoadedScript.RootDataPath, ConversationFolderNode.Text);
			Folder folderForThisNode = LoadedScript.GetFolderByDiskPath(physicalPath);
			ConversationFolderNode.Tag = folderForThisNode;

			// create the nodes for all folders below the root folder
			foreach (Folder folder in script.Folders.Where(folder => (folder != script.RootFolder)))
			{
				FindOrCreateTreeNodeForFolder(script.GetLogicalPath(folder));
			}

			// attach the conversations to the right nodes
			foreach (ConversationModel conv in script.Conversations)
			{
				// use the folder if it exists - else create the node
				TreeNode folderNode = FindOrCreateTreeNodeForFolder(conv.Subfolder);

				// ensureVisible is false because the node is not yet part of the visible tree.
				AddConversationNode(folderNode, conv, false);
			}

			// NOTE: must suspend layout while making changes to treeview, to avoid a painting bug
			treeView.BeginUpdate();

			// since the folder was created independently of treeView.Nodes[0], we need to add it now
			treeView.Nodes[0].Nodes.Add(ConversationFolderNode);

			// The icon manager is initialised only after the conversations node is attached, and
			// its first refresh starts from that node.
			this.p4IconManager.Init(LoadedScript);
			this.p4IconManager.RefreshIcons(ConversationFolderNode);

			// With the first-level preference on, everything is collapsed, then only the script
			// node and its first child (the conversations node) are reopened. Otherwise the whole
			// tree is expanded.
			if (Settings.UserPrefExpandFirstLevelOnly)
			{
				treeView.Nodes[0].Collapse(false);
				treeView.Nodes[0].Expand();
				treeView.Nodes[0].Nodes[0].Expand();
			}
			else
				treeView.Nodes[0].ExpandAll();

			// The submenu is rebuilt from DeclaredConversationType on each Setup.
			// AddConversationContextualFolderClick accepts only the texts "Conversation" and "Menu
			// Text" and throws for any other entry.
			addConversationToolStripMenuItem.DropDownItems.Clear();
			foreach (KeyValuePair<string, ConversationParameters> keyValue in ConversationParameters.DeclaredConversationType)
				addConversationToolStripMenuItem.DropDownItems.Add(keyValue.Key);

			// Sorts every level of the tree by node text. Nodes added later are not placed in
			// order automatically; RenameNode re-sorts one level through SortChildren.
			treeView.Sort();

			treeView.EndUpdate();
			treeView.Show();

			// don't do this step in Loc QA mode, because the "normal" context menus don't exist in that mode, causing
			// null pointer exceptions here
			if (!Settings.EnableLocQAMode)
			{
				// Both sound-tag combo boxes get the script's sound tag names. They live in the
				// normal context menus, which Loc QA mode leaves unattached.
				folderSoundTagToolStripComboBox.Items.Clear();
				ListUtil.AddRange(folderSoundTagToolStripComboBox.Items, LoadedScript.SoundTagNames);
				conversationSoundTagToolStripComboBox.Items.Clear();
				ListUtil.AddRange(conversationSoundTagToolStripComboBox.Items, LoadedScript.SoundTagNames);
			}
		} // Setup

		#endregion

		/// <summary>
		/// Links the currently selected node to the node that is associated with the conversation passed in as an argument.
		/// </summary>
		/// <param name="conversation">The conversation to be find a TreeNode for</param>
		/// <param name="rootNode">The root node used to get all of the conversation's children from.</param>
		public void ChangeCurrentNode(Object conversation, TreeNodeCollection rootNode)
		{
			// Matches Tag by reference, so the argument must be the same model object the tree
			// holds. A null collection means the search starts from the whole tree. Non-matching
			// nodes are searched recursively through their children.
			if (rootNode == null)
				rootNode = this.treeView.Nodes;

			foreach (TreeNode childNode in rootNode)
			{
				if (childNode.Tag == conversation)
				{
					this.treeView.SelectedNode = childNode;
					break;
				}
				else
					ChangeCurrentNode(conversation, childNode.Nodes);
			}
		}

		/// <summary>
		/// Searches from the conversations node for the node whose file is fullPath and refreshes
		/// only that icon.
		/// </summary>
		public void RefreshP4IconForOneFile( string fullPath )
		{
			this.p4IconManager.RefreshIconsForOneFile(ConversationFolderNode, fullPath);
		}

		/// <summary>
		/// Hooked to application-wide events in the constructor, so it must tolerate being called
		/// with no script loaded or after DeleteAllNodes.
		/// </summary>
		private void RefreshAllP4Icons(object sender, EventArgs e)
		{
			if (ConversationFolderNode == null || treeView.Nodes.Count == 0)
				return;

            p4IconManager.RefreshIcons(ConversationFolderNode);
        }

		/// <summary>
		/// ConversationFolderNode is set to null before clearing, so an icon refresh triggered
		/// during or after the clear returns early instead of using a detached node.
		/// </summary>
		public void DeleteAllNodes()
		{
			ConversationFolderNode = null;
			treeView.Nodes.Clear();
		}

		/// <summary>
		/// Create the Script View
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NewScriptViewContextualFileClick(object sender, EventArgs e)
		{
			// This menu belongs to conversation nodes only, so the selected node's Tag is a
			// ConversationModel here.
			viewManager.CreateNewScriptView((ConversationModel)treeView.SelectedNode.Tag);
		}

		/// <summary>
		/// To check if the right button is pressed and enable/disable the "Delete" and "Rename" context (pop up) menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// Any mouse button selects the clicked node. The menu handlers act on SelectedNode, so
			// a right-click must move the selection before the menu opens.
			this.treeView.SelectedNode = e.Node;

			// Update the P4 icons of the selected node.
			if (e.Node.Tag is ConversationModel)
				p4IconManager.RefreshIconsForOneFile(e.Node, (e.Node.Tag as ConversationModel).FullPath);

			// The conversation menu has no Opening handler, so its items are enabled or disabled
			// here on right-click, just before the menu appears.
			if(e.Button == MouseButtons.Right)
			{
				if (e.Node.Tag is ConversationModel)
				{
					ConversationModel conversation = e.Node.Tag as ConversationModel;
					// Source-control state is fetched once for this file, and the *Batch queries
					// below read from that cached result instead of querying again.
					var cachedBatchResultsForThisClick = FileManager.CollectBatchData(conversation.FullPath);

					// Locally changing items need a connection, an unlocked conversation, and a
					// conversation that is not a template target; target conversations are created
					// and deleted by template syncing.
					bool isInPerforce = FileManager.IsConnected && (conversation.IsLocked == false);
					bool notTemplateTarget = conversation is TemplateTargetConversationModel == false;

					bool enableLocalFileChangingItems = isInPerforce && notTemplateTarget;

					deleteConversationToolStripMenuItem.Enabled = enableLocalFileChangingItems;

					conversationBatchToolStripMenuItem.Enabled = enableLocalFileChangingItems;
					renameConversationToolStripMenuItem.Enabled = RenameIsPermitted(conversation);
					// Offered only while connected and when the cached data shows the file is not
					// yet in the depot.
					addToPerforceToolStripMenuItem.Enabled = 
						FileManager.IsConnected && !FileManager.FileExistsInPerforceBatch(conversation.FullPath, cachedBatchResultsForThisClick);
					
					// Revert is offered when the file is open for add or for edit.
					revertToolStripMenuItem.Enabled =
						FileManager.IsConnected
						&& (FileManager.IsOpenForAddBatch(conversation.FullPath, cachedBatchResultsForThisClick)
						|| FileManager.IsOpenForEditBatch(conversation.FullPath, cachedBatchResultsForThisClick));

					// Sync is offered for a depot file that is behind head and not newly opened
					// for add.
					syncToHeadRevisionToolStripMenuItem.Enabled =
						FileManager.IsConnected
						&& FileManager.FileExistsInPerforceBatch(conversation.FullPath, cachedBatchResultsForThisClick)
						&& !FileManager.IsSynchedToHeadRevisionBatch(conversation.FullPath, cachedBatchResultsForThisClick)
						&& !FileManager.IsOpenForAddBatch(conversation.FullPath, cachedBatchResultsForThisClick);

					var convParams = conversation.Parameters;
					// The conversation type's "ScriptWriterView" parameter decides whether "New
					// Script View" is shown. Boolean.Parse throws if the value is not a true/false
					// string.
					openToolStripMenuItem.Visible = Boolean.Parse(convParams.ObtainParameterValue("ScriptWriterView"));
				}
				else if (e.Node.Tag is Folder)
				{
					Folder folder = e.Node.Tag as Folder;

					bool isInPerforce = FileManager.IsConnected && (folder.IsLocked == false);
					bool notTemplateTarget = folder is TemplateTargetFolder == false;
					// For the script's root folder the delete and properties items and two
					// separators are hidden. RenameIsPermitted already refuses renaming it.
					bool isRootFolder = folder == LoadedScript.RootFolder;

					toolStripSeparator2.Visible = !isRootFolder;
					deleteFolderToolStripMenuItem.Visible = !isRootFolder;
					convFolderPropertiesMenuItem.Visible = !isRootFolder;
					toolStripSeparator4.Visible = !isRootFolder;

					// Structural changes need the same two conditions as the conversation items:
					// unlocked and connected, and not a template target.
					bool newStyleEnable = isInPerforce && notTemplateTarget;
					folderBatchToolStripMenuItem.Enabled = newStyleEnable;

					addConversationToolStripMenuItem.Enabled = newStyleEnable;
					addNewSubFolderToolStripMenuItem.Enabled = newStyleEnable;
					renameFolderToolStripMenuItem.Enabled = RenameIsPermitted(folder);
					deleteFolderToolStripMenuItem.Enabled = newStyleEnable;
					// The template submenu only needs an unlocked folder and a connection.
					// Template-target folders can therefore still reach linking and repair, and
					// the Opening handler then sets each entry.
					templateToolStripMenuItem.Enabled = isInPerforce;
				}

			} //END if(e.Button == MouseButtons.Right)


		} // NodeMouseClick

		/// <summary>
		/// Create the Strip List View
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NewListViewContextualFileClick(object sender, EventArgs e)
		{
			// Like the script-view item, this menu only opens on conversation nodes, so the cast
			// holds.
			viewManager.CreateNewListView((ConversationModel)treeView.SelectedNode.Tag);
		}

		/// <summary>
		/// Open or Create a new Script or List view correspondent to the selected node.
		/// If the view already exists open it.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// Only conversation nodes react. Folder nodes keep the tree's default expand and
			// collapse on double-click.
			if (e.Node.Tag == null)
				return;

			if (e.Node.Tag as ConversationModel == null)
				return;

			ConversationModel conv = e.Node.Tag as ConversationModel;	

			// Loc QA mode always opens a list view, whatever the conversation type prefers.
			if (Settings.EnableLocQAMode)
			{
				viewManager.FindOrCreateListView(conv);
				return;
			}

			ConversationParameters convParams = conv.Parameters;

			// Otherwise the type's ScriptWriterView parameter chooses between script view and list
			// view. An existing view is reused rather than duplicated.
			if(bool.Parse(convParams.ObtainParameterValue("ScriptWriterView")))
				viewManager.FindOrCreateScriptView(conv);
			else
				viewManager.FindOrCreateListView(conv);

		} // NodeMouseDoubleClick (Create List or Script View)


		/// <summary>
		/// Duplicate means the name already exists in the script. TemplateDuplicate means the
		/// suffixed name would clash inside at least one template target.
		/// </summary>
		private enum NameValidationResult { Valid, Invalid, Duplicate, TemplateDuplicate };

		/// <summary>
		/// Checks run in order and the first failure wins: empty, non-ASCII, forbidden character,
		/// name already used anywhere in the script by a conversation or folder, then clashes in
		/// template targets. For example, "intro scene" is Invalid because of the space, and
		/// "intro" is Duplicate if a folder named intro exists in another branch.
		/// </summary>
		private NameValidationResult ValidateName(
			Folder parentFolder,
			string nameToCheck, 
			out string validationFailureReason)
		{
			validationFailureReason = null;

			if (EnumerableUtil.IsEmpty(nameToCheck))
			{
				validationFailureReason = "Empty name not permitted.";
				return NameValidationResult.Invalid;
			}

			// Regex to detect if a character is outside the ASCII range
			// We can't detect non-ASCII characters by converting to ASCII since a non-ASCII character
			// may have an ASCII equivalent that is the same as an existing conversation, or folder
			if(Regex.IsMatch(nameToCheck, @"[^\u0000-\u007F]"))
            {
				validationFailureReason = "Non-ASCII (UTF8 multi byte) characters not permitted";
				return NameValidationResult.Invalid;
			}

			// Space and tab are rejected along with the characters Windows forbids in file names.
			if (nameToCheck.IndexOfAny(new char[] { ' ', '\t', '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) != -1)
			{
				validationFailureReason = "Invalid characters in name (/\\:*?\"<>|).";
				return NameValidationResult.Invalid;
			}

			// Held in a lambda so the same test can check both the plain name and each target's
			// suffixed name below.
			Func<string, bool> duplicateNameCheckFunc =
				name => LoadedScript.ConversationExists(name) || LoadedScript.GetFolderByName(name) != null;

			if (duplicateNameCheckFunc(nameToCheck))
			{
				validationFailureReason = string.Format("{0} already exists.", nameToCheck);
				return NameValidationResult.Duplicate;
			}
			
			// For a template folder, ApplyTemplateAction visits every target, so one call collects
			// all conflicts rather than stopping at the first. That call also shows a progress bar
			// when targets exist.
			if (parentFolder is TemplateFolder)
			{
				bool hasObjectWithThisNameAlready = false;
				List<string> conflicts = new List<string>();

				ApplyTemplateAction(parentFolder as TemplateFolder,  
					(Template template, ITemplateTargetItem targetItem, TemplateTargetRootFolder targetRootFolder) =>
				{
					string nameWithSuffix = targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(nameToCheck);
					bool foundNameConflict = duplicateNameCheckFunc(nameWithSuffix);

					if(foundNameConflict)
					{
						conflicts.Add(string.Format("Template target item {0} already exists.", nameWithSuffix));
						hasObjectWithThisNameAlready = true;
					}
				});

				if (hasObjectWithThisNameAlready)
				{
					// All conflict messages are joined into one reason line for the prompt.
					validationFailureReason = string.Join(" ", conflicts);
					return NameValidationResult.TemplateDuplicate;
				}
			}

			return NameValidationResult.Valid;
		} // ValidateName

		
		/// <summary>
		/// Pops up a modal text entry dialog to enter a valid object name.
		/// By default, this method will accept a currentName item if it is valid.
		/// </summary>
		/// <param name="parentFolder"></param>
		/// <param name="currentName">The name to start with. (newly created folders default to something
		/// other than an empty name.)</param>
		/// <param name="objectType">The type of object to enter a name for.</param>
		/// <param name="basePrompt">The prompt to display</param>
		/// <returns>The name entered, or null.</returns>
		private string GetValidObjectNameFromUser(
			Folder parentFolder, 
			string currentName, 
			string objectType, 
			string basePrompt = "Enter a unique name for the new ", 
			bool assumeCurrentNameIsValid = false)
		{
			// Shows the text-entry dialog until the user cancels, enters a valid name, or keeps
			// the current name with assumeCurrentNameIsValid set. After a failed check the prompt
			// starts with the reason, and the box keeps what the user typed. Typing "a b" re-shows
			// the prompt with "'a b' is not a valid name: ..." above the original prompt.
			string initialPrompt = string.Format(basePrompt + "{0}:", objectType);
			string prompt = initialPrompt;
			string newName = null;
			string textInBox = currentName;

			bool keepRequesting = true;
			while (keepRequesting)
			{
				newName = TextEntrySingleLineView.TextEntrySingleLineView.Show("Enter a name for the new " + objectType, prompt, textInBox);
						
				// A null result means the dialog was cancelled. The method then returns null and
				// callers abort.
				if (newName == null)
					keepRequesting = false;
				else if (assumeCurrentNameIsValid && newName == currentName)
					keepRequesting = false;
				else
				{
					textInBox = newName;
					string reason;
					var resultOfValidation = ValidateName(parentFolder, newName, out reason);

					switch (resultOfValidation)
					{
						case NameValidationResult.Invalid:
							prompt = string.Format("'{0}' is not a valid name: {1}\n{2}", newName, reason, initialPrompt);
							break;
						case NameValidationResult.Duplicate:
						case NameValidationResult.TemplateDuplicate:
							prompt = string.Format("{0} is already in use: {1}\n{2}", newName, reason, initialPrompt);
							break;
						// The default branch also ends the loop, so any future enum value counts
						// as valid.
						case NameValidationResult.Valid:
						default:
							keepRequesting = false;
							break;
					} // end switch(ValidateName(newName))

				} // end if(newName == currentName)
			} // end while(keepRequesting)

			return newName;
		} // GetValidObjectNameFromUser


		/// <summary>
		/// Runs when a type is picked from the Add New Conversation submenu. The name is asked for
		/// first, then the clicked item's text is mapped to the conversation type.
		/// </summary>
		private void AddConversationContextualFolderClick(object sender, ToolStripItemClickedEventArgs eventArgs)
		{
			TreeNode parentTNode = treeView.SelectedNode;

			string desiredName = FindNewConversationName("conversation");
			string newName = GetValidObjectNameFromUser(
				parentTNode.Tag as Folder, 
				desiredName, 
				"conversation");

			if (newName == null)
				return;

			ConversationModel.ConversationTypeEnum type;
			string selectedType = eventArgs.ClickedItem.Text;

			switch (selectedType)
			{
				case "Conversation":
					type = ConversationModel.ConversationTypeEnum.Conversation;
					break;
				case "Menu Text":
					type = ConversationModel.ConversationTypeEnum.MenuText;
					break;
				default:
					throw new ScriptModel.InvalidConversationTypeException("Conversation type " + selectedType + " is invalid");
			}

			var parentFolder = parentTNode.Tag as Folder;
			// The conversation is added to the template folder first. The sync afterwards creates
			// the matching conversations in each target, and the journal records what was created.
			AddNewConversation(parentFolder, newName, type);

			if (parentFolder is TemplateFolder)
			{
				ErrorList issues = new ErrorList();
				ConversationCreateDeleteJournal journal = new ConversationCreateDeleteJournal();
				SyncTemplateToTargets(parentFolder as TemplateFolder, issues, journal);
				issues.ShowIfNonEmpty("The following issues were encountered while creating matching conversations in template targets:", "Issues found");
				// ShowIfNonEmpty keeps both reports silent when nothing happened.
				journal.ShowIfNonEmpty();
			}
		} // AddConversationContextualFolderClick



		private void AddNewSubFolderContextualClick(object sender, EventArgs eventArgs)
		{
			TreeNode node = treeView.SelectedNode;

			// The suggestion is unique only among the selected node's direct children.
			// ValidateName inside the dialog loop still checks the whole script.
			string suggestedName = FindNewSubFolderName();
			string newName = GetValidObjectNameFromUser(
				node.Tag as Folder, 
				suggestedName, 
				"folder");

			if (newName == null)
				return;

			var parentFolder = treeView.SelectedNode.Tag as Folder;
			// As with conversations, the folder is created in the template first, and
			// SyncTemplateToTargets then adds the matching folders to the targets.
			CreateNewFolder(parentFolder, newName);

			if(parentFolder is TemplateFolder)
			{
				ErrorList issues = new ErrorList();
				ConversationCreateDeleteJournal journal = new ConversationCreateDeleteJournal();
				SyncTemplateToTargets(parentFolder as TemplateFolder, issues, journal);
				issues.ShowIfNonEmpty("The following issues were encountered while creating matching folders in template targets:", "Issues found");
				journal.ShowIfNonEmpty();
			}

		} // AddNewSubFolderContextualClick


		/// <summary>
		/// This method adds a new conversation view and conversation node, and updates the LoadedScript
		/// </summary>
		/// <param name="parentFolder"></param>
		/// <param name="conversationName"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private ConversationModel AddNewConversation(Folder parentFolder, string conversationName, ConversationModel.ConversationTypeEnum type,
			bool createView = true, bool ensureVisible = true)
		{
			// Returns null without adding a view or node when the script refuses the conversation.
			// A Conversation-type item opens a script view and any other type a list view.
			// Template syncing passes false for both flags so that no view opens and no scrolling
			// happens for each target.
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				var newConv = LoadedScript.AddNewConversation(conversationName,
					LoadedScript.GetLogicalPath(parentFolder), type);
				if (newConv == null)
					return null;

				if (createView)
				{
					if (type == ConversationModel.ConversationTypeEnum.Conversation)
						viewManager.CreateNewScriptView(newConv);
					else
						viewManager.CreateNewListView(newConv);
				}

				// The parent node is found by scanning the tree for the node whose Tag is
				// parentFolder.
				TreeNode node = FindTreeNodeForItem(parentFolder);
				AddConversationNode(node, newConv, ensureVisible);

				return newConv;
			}
		} // AddNewConversation


		/// <summary>
		/// Find a conversation with the given prefix and will add a suffix with the current
		/// highest number if there was a conversation with the same name already exists.
		/// @return name of the conversation that doesn't conflict with an existing conversation.
		/// </summary>
		/// <param name="prefixName"></param>
		/// <returns></returns>
		private string FindNewConversationName(string prefixName)
		{
			// Appends an increasing number in parentheses until the name is free in the whole
			// script. If "conversation" exists the result is "conversation(0)", and if that exists
			// too it is "conversation(1)".
			string conversationName = prefixName;
			int num = 0; // initial value for number in case there is no conversation yet

			while (LoadedScript.ConversationExists(conversationName))
				conversationName = 
					string.Format(CultureInfo.InvariantCulture, "{0}({1})", prefixName, num++);

			return conversationName;
		} // FindNewConversationName


		/// <summary>
		/// Find a subFolder with the following naming convention: Folder+number. The number will be the next in the
		/// current order to be added at the end of the Node list. The syntax is: Folder+number
		/// @return name of the subFolder that doesn't conflict with one that already exists
		/// </summary>
		/// <returns></returns>
		private string FindNewSubFolderName()
		{
			// Tries Folder0, Folder1, and so on, against the node keys of the selected node's
			// direct children only. Find with false does not search deeper levels.
			string name;
			int num = 0; // initial value for number in case there's no folder yet
			do
			{
				name = string.Format(CultureInfo.InvariantCulture, "Folder{0}", num++);
			}
			while (treeView.SelectedNode.Nodes.Find(name, false).Length != 0);

			return name;
		} // FindNewSubFolderName


		private TreeNode AddConversationNode(TreeNode node, ConversationModel conversation, bool ensureVisible)
		{
			// The node's key and text are both the conversation name.
			// FindOrCreateTreeNodeForFolder and FindNewSubFolderName look nodes up by key, and the
			// rename methods keep key and text in step.
			var conversationTreeNode = node.Nodes.Add(conversation.Name, conversation.Name);
			conversationTreeNode.ImageKey = GetImageKeyForProjectItem(conversation);
			conversationTreeNode.SelectedImageKey = GetImageKeyForProjectItem(conversation);
			conversationTreeNode.ContextMenuStrip = conversationContextMenu;
			conversationTreeNode.Tag = conversation;
			if (ensureVisible)
				conversationTreeNode.EnsureVisible();

			return conversationTreeNode;
		} // AddConversationNode


		/// <summary>
		/// The confirmation defaults to Cancel. For a template conversation, the matching
		/// conversation in every target is deleted before the template conversation itself.
		/// </summary>
		private void DeleteConversationContextualFileClick(object sender, EventArgs e)
		{
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				var conversation = treeView.SelectedNode.Tag as ConversationModel;

				if (MessageBox.Show(string.Format(CultureInfo.CurrentCulture,
						"The conversation '{0}' will be deleted permanently!", conversation.Name),
					"WARNING", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button2, 0) == DialogResult.OK)
				{
					if (conversation is TemplateConversationModel)
					{
						// Template conversations are handed to ApplyTemplateAction as
						// ITemplateItem so it can find the template and its targets.
						ITemplateItem templateConversation = conversation as ITemplateItem;
						ApplyTemplateAction(templateConversation, (Template template, ITemplateTargetItem targetConversation, TemplateTargetRootFolder targetRootFolder) =>
						{
							DeleteConversation(targetConversation as ConversationModel);
						});
					}

					DeleteConversation(conversation);
				}
			}
			treeView.Refresh();
		} // DeleteConversationContextualFileClick


		/// <summary>
		/// Removes the conversation from the script, then closes its views, then removes its node.
		/// The node is found by its Tag, so this works while the model object still exists.
		/// </summary>
		private void DeleteConversation(ConversationModel conversation)
		{
			LoadedScript.DeleteConversation(conversation);
			viewManager.RemoveAllConversationViews(conversation);
			DeleteTreeNodeForItem(conversation);
		}

		
		/// <summary>
		/// remove the entire folder, including the subfolders and conversations; 
		/// remove the nodes from the tree
		/// after this the underlying folder object will not exist anymore
		/// </summary>
		private void DeleteFolderContextualClick(object sender, EventArgs e)
		{
			// Asks once for the template folder. Its targets' matching folders are then deleted
			// without further prompts before the folder itself.
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// delete the folder in the file structure
				if (MessageBox.Show("This folder and ALL the conversations under it will be deleted permanently!", "WARNING",
					MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button2, 0) == DialogResult.OK)
				{
					var folder = treeView.SelectedNode.Tag as Folder;

					if (folder is TemplateFolder)
					{
						ITemplateItem templateFolder = folder as ITemplateItem;
						ApplyTemplateAction(templateFolder,
							(Template template, ITemplateTargetItem targetFolder, TemplateTargetRootFolder targetRootFolder) =>
							{
								DeleteFolder(targetFolder as Folder);
							});
					}

					DeleteFolder(folder);
				}
			}
		}

		/// <summary>
		/// The node is removed first, while the folder object is still attached to its Tag. The
		/// script then deletes the folder with all its subfolders and conversations.
		/// </summary>
		private void DeleteFolder(Folder folder)
		{
			DeleteTreeNodeForItem(folder);
			LoadedScript.DeleteFolderRecursively(folder);
		}

		private void DeleteTreeNodeForItem(IProjectItem item)
		{
			// Expects a node to exist for the item. FindTreeNodeForItem returns null when none
			// does, and Remove on null would throw.
			TreeNode parentTNode = FindTreeNodeForItem(item);
			parentTNode.Remove();
		}

		/// <summary>
		/// copy a conversation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CopyConversationContextualFileClick(object sender, EventArgs e)
		{
			// The conversation data goes to ScriptModel's static clipboard. Only the name is kept
			// here, for the paste dialog's default text.
			ScriptModel.CopyConversationToClipboard(
				((ConversationModel)treeView.SelectedNode.Tag));

			clipBoardConvName = ((ConversationModel)treeView.SelectedNode.Tag).Name;

		} //CopyConversationContextualFileClick



		/// <summary>
		/// Runs each time the folder menu opens. Paste is enabled only while the shared clipboard
		/// holds a conversation. There are three cases: a template folder (delete allowed only on
		/// its root, and only when connected), a template-target folder (link item offers unlink or
		/// change), and a plain folder (make or link when connected).
		/// </summary>
		private void solExpConvFolderContextMenu_Opening(object sender, CancelEventArgs e)
		{
			pasteToolStripMenuItem.Enabled = !ScriptModel.IsClipboardEmpty;

			TreeNode selectedNode = treeView.SelectedNode;
			Folder itemNode = selectedNode.Tag as Folder;

			bool isTTargetFolder = itemNode is TemplateFolder;
			bool folderIsTargetFolderOrTTFolder = itemNode is TemplateTargetFolder;

			if (folderIsTargetFolderOrTTFolder)
				repairTargetsToolStripMenuItem.Text = "Repair this Target";
			else
				repairTargetsToolStripMenuItem.Text = "Repair all Targets";

			// Repair is available on template folders and template-target folders. The label
			// changes so that a target repairs only itself while a template repairs all its
			// targets.
			repairTargetsToolStripMenuItem.Enabled = isTTargetFolder || folderIsTargetFolderOrTTFolder;
			linkTemplateMenuItem.Text = "Link to Template...";

			if (isTTargetFolder)
			{
				bool isTargetRootFolder = itemNode is TemplateRootFolder;

				deleteTemplateMenuItem.Enabled = isTargetRootFolder && FileManager.IsConnected;
				makeTemplateStripMenuItem.Enabled = false;
				linkTemplateMenuItem.Enabled = false;
			}
			else if(folderIsTargetFolderOrTTFolder)
			{
				makeTemplateStripMenuItem.Enabled = false;
				deleteTemplateMenuItem.Enabled = false;
				linkTemplateMenuItem.Enabled = FileManager.IsConnected;
				linkTemplateMenuItem.Text = "Unlink/Change Template...";
			}
			else
			{
				makeTemplateStripMenuItem.Enabled = FileManager.IsConnected;
				deleteTemplateMenuItem.Enabled = false;
				linkTemplateMenuItem.Enabled = FileManager.IsConnected;
			}
		}

		/// <summary>
		/// Paste a conversation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The name is checked against the template folder, including target suffixes. Targets
			// then receive a copy under their suffixed names with no view opened, and the template
			// folder receives its copy last, with a view.
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				TreeNode node = treeView.SelectedNode;

				var parentFolder = node.Tag as Folder;

				string pastedConversationName = GetValidObjectNameFromUser(
					parentFolder, 
					"Copy of " + clipBoardConvName, 
					"conversation");

				if (pastedConversationName != null)
				{
					if (parentFolder is TemplateFolder)
					{
						TemplateFolder templateFolder = parentFolder as TemplateFolder;
						ApplyTemplateAction(templateFolder,
							(Template template, ITemplateTargetItem targetParentFolder, TemplateTargetRootFolder targetRootFolder) =>
						{
							string childTargetName = targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(pastedConversationName);
							PasteConversation(targetParentFolder as Folder, childTargetName, false, false);
						});
					}

					PasteConversation(parentFolder, pastedConversationName);
				}
			}
		} // pasteToolStripMenuItem_Click


		/// <summary>
		/// Creates an empty conversation of the clipboard conversation's type, copies the content
		/// into it, and gives it new GUIDs so the copy does not share identifiers with its source.
		/// It is then saved. If creation fails, nothing is copied or saved.
		/// </summary>
		private void PasteConversation(Folder intoFolder, string conversationName, bool createView = true, bool ensureVisible = true)
		{
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				var newConv = AddNewConversation(intoFolder, conversationName,
					ScriptModel.ConvInClipBoard.ConversationType, createView, ensureVisible);
				if (newConv == null)
					return;
				newConv.CopyFrom(ScriptModel.ConvInClipBoard);
				newConv.GenerateNewGuids();
				newConv.Save(true);
			}
		} // PasteConversation


		/// <summary>
		/// Rename the name of a conversation or folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SolutionExplorer_KeyDown(object sender, KeyEventArgs e)
		{
			// F2 for renaming
			if (e.KeyCode == Keys.F2)
			{ 
				// F2 on the tree renames the selected node, after the same permission check that
				// enables the Rename menu items.
				TreeNode node = this.treeView.SelectedNode;
				bool allowRename = false;

				if (node.Tag is ConversationModel)
					allowRename = RenameIsPermitted(node.Tag as ConversationModel);
				else if (node.Tag is Folder)
					allowRename = RenameIsPermitted(node.Tag as Folder);

				if (allowRename)
					RenameNode(node);
			}

		} // SolutionExplorer_KeyDown


		/// <summary>
		/// if the folder is locked, is the root folder, or is a template target folder we will not permit renaming.
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		private bool RenameIsPermitted(Folder folder)
		{
			// Refuses renaming for locked folders, the script's root folder and template-target
			// folders. Target folders are renamed only through their template.
			if (folder.IsLocked)
				return false;

			if (folder == LoadedScript.RootFolder)
				return false;

			if (folder is TemplateTargetFolder)
				return false;

			return true;
		}


		/// <summary>
		/// if the conversation is locked, or a reference conversation we will not permit renaming.
		/// </summary>
		/// <param name="conversation"></param>
		/// <returns></returns>
		private bool RenameIsPermitted(ConversationModel conversation)
		{
			// Locked conversations and template-target conversations cannot be renamed directly. A
			// target conversation changes name when its template conversation is renamed.
			if (conversation.IsLocked)
				return false;

			if (conversation is TemplateTargetConversationModel)
				return false;

			return true;
		}


		/// <summary>
		/// Rename an existing folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RenameFolderContextualClick(object sender, EventArgs e)
		{
			// The conversation menu's Rename item is also wired to this handler, so it renames
			// both folders and conversations.
			TreeNode node = this.treeView.SelectedNode;

			RenameNode(node);
		} //RenameFolderContextualClick


		private void RenameNode(TreeNode selectedNode)
		{
			// Gets a new name, then checks the item and each template target's suffixed name for
			// clashes on disk or in source control. If any clash exists, nothing is renamed.
			// Otherwise the targets are renamed, then the item, and icons are refreshed. The
			// parent level is re-sorted later through BeginInvoke.
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				IProjectItem projectItem = selectedNode.Tag as IProjectItem;

				string folderOrConversation;
				if (projectItem is Folder)
					folderOrConversation = "folder";
				else
					folderOrConversation = "conversation";

				// The node key equals the item name, because every node-creating method in this
				// class sets key and text to the name.
				string originalName = selectedNode.Name;

				string newName = GetValidObjectNameFromUser(
					selectedNode.Parent.Tag as Folder,
					originalName, 
					folderOrConversation, 
					string.Format("Current name: {0}. Enter a new name for this ", originalName), true);
				if (newName == null)
					return;
						
				if (newName != originalName)
				{
					bool overlaps = false;
					// Dispatches on item type. A Folder checks its directories on disk, and a
					// ConversationModel checks its file.
					Func<IProjectItem, string, bool> overlapCheckFunc = (IProjectItem item, string name) =>
					{
						if (item is Folder)
							return WouldRenameFolderOverlapExistingMoveAddDeleteOperation(item as Folder, name);
						if (item is ConversationModel)
							return WouldRenameConversationOverlapExistingMoveAddDeleteOperation(item as ConversationModel, name);

						G2Debug.Fail("unimplemented item class");
						return false;
					};

					if (projectItem is ITemplateItem)
					{
						ApplyTemplateAction(projectItem as ITemplateItem, (Template template, ITemplateTargetItem targetItem, TemplateTargetRootFolder targetRootFolder) =>
						{
							// |= means a clash in any one target blocks the whole rename.
							overlaps |= overlapCheckFunc((IProjectItem)targetItem, targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(newName));
						});
					}

					overlaps |= overlapCheckFunc(projectItem, newName);

					if (overlaps)
					{
						string existingItemKind = projectItem is Folder ? "folder" : ".sweetDialog file";
						string message = string.Format("Unable to rename {0} '{1}' to '{2}', because either:\n\n- a {3} with this name already exists, or \n- an existing perforce move, add or delete operation overlaps with the requested move, or\n- someone else has a file checked out that overlaps with the requested move.\n\nTo continue, try a different name, submit or revert the existing move, or go and talk to the other person :)",
							folderOrConversation.ToLower(), originalName, newName, existingItemKind);
						MessageBox.Show(message, "Unable to rename", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					// BeginUpdate holds off repainting while several nodes change names. EndUpdate
					// follows once the item and its targets are done.
					treeView.BeginUpdate();

					if (projectItem is ITemplateItem)
					{
						ITemplateItem item = projectItem as ITemplateItem;
						ApplyTemplateAction(item, (Template template, ITemplateTargetItem targetItem, TemplateTargetRootFolder targetRootFolder) =>
						{
							string nameWithFolderSuffix = targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(newName);
							RenameItem(targetItem, nameWithFolderSuffix);
						});
					}

					RenameItem(projectItem, newName);

					treeView.EndUpdate();
					RefreshAllP4Icons(null, null);

					// The sort is queued to run after this handler returns. SortChildren clears
					// and re-adds the parent's child nodes, so only that one level is re-ordered.
					this.BeginInvoke((System.Action)(() =>
					{
						var parentNode = selectedNode.Parent;
						SortChildren(parentNode);
					}));
				}
			}
		} // RenameNode
		
		private bool WouldRenameConversationOverlapExistingMoveAddDeleteOperation(
			ConversationModel conversation, string newName)
		{
			// newPath holds the conversation's current full path. The target path keeps its
			// directory and extension and swaps in the new name, so "...\a\intro.ext" renamed to
			// "outro" becomes "...\a\outro.ext".
			string newPath = conversation.FullPath;

			string newDiskPath = Path.Combine(Path.GetDirectoryName(newPath), newName + Path.GetExtension(newPath));

			bool overlapsFile = File.Exists(newDiskPath);
			// A clash is either an existing file at the target path or a FileManager report that
			// the move would collide with a pending add, move or delete.
			overlapsFile |= FileManager.WouldMoveFileOperationOverlapExistingAddMoveDeleteOperation(newPath, newDiskPath);

			return overlapsFile;
		}


		private void RenameItem(IProjectItem item, string newName)
		{
			// Any item that is neither a conversation nor a folder is ignored.
			if (item is ConversationModel)
				RenameConversation(item as ConversationModel, newName);
			else if (item is Folder)
				RenameFolder(item as Folder, newName);
		}


		private void RenameConversation(ConversationModel conversation, string newName)
		{
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// Both paths are computed before conversation.Rename runs, so the move source is
				// the old path. The icon refresh below reads FullPath after the rename.
				string oldPath = conversation.FullPath;
				string newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName + Path.GetExtension(oldPath));

				TreeNode node = FindTreeNodeForItem(conversation);
				node.Name = newName;
				node.Text = newName;

				// The model is renamed first, then the file is moved through FileManager, then
				// open views are retitled.
				conversation.Rename(newName);
				FileManager.MoveFile(oldPath, newPath);
				viewManager.RenameAllConversationViews(conversation);
				p4IconManager.RefreshIconsForOneFile(node, conversation.FullPath);
			}
		} // RenameConversation


		private void RenameFolder(Folder folder, string newName)
		{
			// The old path is read before any change, because the tag-file update needs the
			// folder's current location.
			string oldFolderPath = folder.FolderPath;

			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// Folder tag keys are updated first, while the old path still identifies the
				// entries to change.
				RenameFolderNameInFolderTagFile(oldFolderPath, newName);

				var diskPaths = LoadedScript.ConstructFolderDiskPaths(folder);

				// A folder can have several disk paths. Each one that exists is moved to a sibling
				// directory with the new name, and missing ones are skipped.
				foreach (var path in diskPaths)
				{
					if (Directory.Exists(path))
					{
						string directoryContainingFolder = Path.GetDirectoryName(path);
						string newDiskPath = Path.Combine(directoryContainingFolder, newName);
						FileManager.MoveFolder(path, newDiskPath);
					}
				}
			}

			// The folder object and its node are renamed after the disk moves, outside the write
			// scope.
			folder.Rename(newName);

			TreeNode node = FindTreeNodeForItem(folder);
			node.Name = newName;
			node.Text = newName;
		} // RenameFolder


		/// <summary>
		/// task: let the user know if renaming the current folder leads to an overlap with an existing file, folder, or
		/// perforce add, edit or delete entry
		///	steps:
		///	- check if current replacement string exists in perforce (file IS in perforce, or IS in depot but not NOT synced)
		///	  - if so, then is it open for any operation?
		///	  - if it is open for something, then we can't do the move, and must warn the user
		///	for both folders and conversations:
		///	- check if there is an existing non-perforce file or folder with this name
		///	- if so warn the user
		///	for folders:
		///	- check if there is an existing subfolder
		///	- check if any children are open, or if children exist in perforce but are not synced
		///	  - if so warn the user
		///	for conversations:
		///	- nothing else to check
		///	- UNLESS: later, for conversations with further dependencies, we have a routine that recursively 
		///	  renams dependencies and we will have to do this check recursively
		/// </summary>
		private bool WouldRenameFolderOverlapExistingMoveAddDeleteOperation(Folder folder, string newName)
		{
			// Returns true at the first existing disk path whose renamed sibling already exists as
			// a directory, or whose move FileManager reports as colliding with a pending
			// operation. Disk paths that do not exist are ignored.
			G2Debug.Assert(!string.IsNullOrEmpty(LoadedScript.RootPath), "Root path should not be empty");

			var diskPaths = LoadedScript.ConstructFolderDiskPaths(folder);

			foreach (var path in diskPaths)
			{
				if (Directory.Exists(path))
				{
					string directoryContainingFolder = Path.GetDirectoryName(path);
					string newDiskPath = Path.Combine(directoryContainingFolder, newName);

					bool overlapsFile = Directory.Exists(newDiskPath);
					overlapsFile |= FileManager.WouldMoveFolderOperationOverlapExistingMoveAddDeleteOperation(path, newDiskPath);

					if (overlapsFile)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// rename the folder in the folder tag file if required
		/// </summary>
		/// <param name="fullPathOldName"></param>
		/// <param name="newName"></param>
		private void RenameFolderNameInFolderTagFile(string fullPathOldName, string newName)
		{
			// Turns the old folder path into a tag-file relative path, then re-keys every tag at
			// or below that folder. For "C:\proj\conversations\a", the first separator at index 2
			// or later gives "\proj\conversations\a", and dropping the leading directory gives
			// "conversations\a". Renaming to "b" turns key "conversations\a\x" into
			// "conversations\b\x" and leaves "conversations\ab" alone.
			char[] separator = new char[] { Path.DirectorySeparatorChar };

			// remove the parent directory from the string starting with the second occurrence
			// of Path.DirectorySeparatorChar
			int startIndex = fullPathOldName.IndexOfAny(separator, 2);
			
			string relativePath = fullPathOldName.Substring(startIndex);

			// remove the leading directory from the relative path so that the paths are relative
			// to the Data folder 
			int parentDirIndex = relativePath.IndexOfAny(separator, 1);
			// When no second separator exists the method changes nothing and does not save the tag
			// file.
			if (parentDirIndex != -1)
			{
				relativePath = relativePath.Substring(parentDirIndex + 1);

				// collect the keys that need to change
				var keysToUpdate = new List<string>();
				var updatedFolderTags = new Dictionary<string, string>();
				foreach(KeyValuePair<string,string> kvp in LoadedScript.FolderTags)
				{
					// Appending a separator to both sides makes the match end on a whole folder
					// name, so "conversations\ab" does not match "conversations\a".
					if((kvp.Key + Path.DirectorySeparatorChar).Contains(relativePath + Path.DirectorySeparatorChar))
					{
						string updatedKey = kvp.Key.Replace(relativePath, Path.GetDirectoryName(relativePath) + "\\" + newName);
						updatedFolderTags[updatedKey] = kvp.Value;
						keysToUpdate.Add(kvp.Key);
					}
				} // END foreach(KeyValuePair<string,string> kvp in LoadedScript.FolderTags)

				// New keys are collected first and applied after the loop, because FolderTags
				// cannot be changed while it is being enumerated. Old keys are removed last.
				foreach (var kvp in updatedFolderTags)
					LoadedScript.FolderTags[kvp.Key] = kvp.Value;

				foreach(var key in keysToUpdate)
					LoadedScript.FolderTags.Remove(key);

				FileManager.SaveFolderTagFile(LoadedScript.RootPath, LoadedScript.FolderTags);
			} // END if(parentDirIndex != -1)
		} // RenameFolderNameInFolderTagFile



		/// <summary>
		/// Create a new folder given the name and the parentFolder, and add a tree node for it
		/// under the node of the parent folder.
		/// </summary>
		/// <param name="parentFolder"></param>
		/// <param name="newFolderName"></param>
		/// <returns></returns>
		private Folder CreateNewFolder(Folder parentFolder, string newFolderName)
		{
			// The node is added under the parent's node before the script creates the folder, then
			// tagged with the new folder. Its key and text are the folder name.
			var parentNode = FindTreeNodeForItem(parentFolder);
			TreeNode node = parentNode.Nodes.Add(newFolderName, newFolderName);
			
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				Folder newFolder = LoadedScript.CreateNewFolder(parentFolder, newFolderName);

				node.Tag = newFolder;
				node.ContextMenuStrip = folderContextMenu;
				node.ImageKey = GetImageKeyForProjectItem(newFolder);
				node.SelectedImageKey = GetImageKeyForProjectItem(newFolder);
				return newFolder;
			}
		} // CreateNewFolder

		/// <summary>
		/// Within each branch the template and template-target types are tested before the plain
		/// type. Unknown item types trigger a debug failure and return null.
		/// </summary>
		public static string GetImageKeyForProjectItem(IProjectItem item)
		{
			if(item is Folder)
			{
				if (item is TemplateFolder)
					return TEMPLATE_FOLDER_ICON_KEY;
				else if (item is TemplateTargetFolder)
					return REFERENCE_FOLDER_ICON_KEY;
				else
					return FOLDER_ICON_KEY;
			}
			else if(item is ConversationModel)
			{
				if (item is TemplateConversationModel)
					return TEMPLATE_CONVERSATION_ICON_KEY;
				else if (item is TemplateTargetConversationModel)
					return REFERENCE_CONVERSATION_ICON_KEY;
				else
					return CONVERSATION_ICON_KEY;
			}

			G2Debug.Fail("Missing icon for project item");
			return null;
		}
		
		/// <summary>
		/// Find a TreeNode to attach the new conversation to. If the folder does not exist in the TreeNode already, create the node
		/// </summary>
		/// <param name="logicalPath">The logical path of the folder we are searching for.</param>
		/// <returns></returns>
		private TreeNode FindOrCreateTreeNodeForFolder(string logicalPath)
		{
			// Walks a logical path down from the conversations node, creating missing nodes on the
			// way, and returns the deepest node. For "\conversations\a\b", the prefix is cut to
			// leave "a\b", then child "a" is found or created under the conversations node, then
			// "b" under "a". Paths are expected to start with "\conversations\".
			G2Debug.Assert(LoadedScript.HasFolderForLogicalPath(logicalPath), logicalPath + " must map to an existing folder");

			// The root folder maps directly to the conversations node, which has no path segment
			// of its own.
			if (LoadedScript.GetFolderByLogicalPath(logicalPath) == LoadedScript.RootFolder)
				return ConversationFolderNode;

			TreeNode currentNode = ConversationFolderNode;

			// remove the conversations prefix
			string relativeRemainder = logicalPath.Substring("\\conversations\\".Length);
			string cumulativeLogicalPath = LoadedScript.GetLogicalPath(LoadedScript.RootFolder);
			Folder cumulativeFolder = LoadedScript.RootFolder;

			// traverse the logical path, for each subfolder, if it doesn't have a corresponding node, create one
			string[] pathParts = relativeRemainder.Split(Path.DirectorySeparatorChar);

			foreach (string currentFolderName in pathParts)
			{
				var subNodes = currentNode.Nodes.Find(currentFolderName, false);

				TreeNode subNode = subNodes.FirstOrDefault();
				if(subNode == null)
				{
					G2Debug.Assert(currentNode.Tag != null, "must not have null tag on a node");

					// The new node's folder is found by disk path, built from the parent folder's
					// FolderPath plus this segment.
					var logicalSubPathOfCurrentFolder = Path.Combine(cumulativeFolder.FolderPath, currentFolderName);
					
					subNode = currentNode.Nodes.Add(currentFolderName, currentFolderName);

					var folderForThisSubNode = LoadedScript.GetFolderByDiskPath(logicalSubPathOfCurrentFolder);

					subNode.Tag = folderForThisSubNode;
					subNode.ContextMenuStrip = folderContextMenu;
					subNode.ImageKey = GetImageKeyForProjectItem(folderForThisSubNode);
					subNode.SelectedImageKey = GetImageKeyForProjectItem(folderForThisSubNode);
				}

				currentNode = subNode;
				cumulativeLogicalPath = cumulativeLogicalPath + "\\" + currentFolderName;
				// The parent folder for the next segment comes from the growing logical path, so
				// each level builds on the one above it.
				cumulativeFolder = LoadedScript.GetFolderByLogicalPath(cumulativeLogicalPath);
			} // foreach (string currentFolderName in pathParts)

			return currentNode;
		} // FindOrCreateTreeNodeForFolder
		

		private void syncToHeadRevisionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The menu item that leads here only opens on conversation nodes, and it is enabled
			// only when the file is behind head.
			ConversationModel conversation = (ConversationModel)(treeView.SelectedNode.Tag);

			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				ErrorList errorList = new ErrorList();
				FileManager.SyncFile(conversation.FullPath);
				// After syncing, the conversation is reloaded from disk. Open views are reloaded
				// only when the reload fully succeeded with no issues; otherwise the issues are
				// shown and the views are left as they were.
				bool successfullyFullyLoaded = conversation.Reload(errorList);

				// if the reload reported issues or didn't fully succeed, show them; otherwise reload the views
				if (errorList.Any() || !successfullyFullyLoaded)
				{
					errorList.Show("The following issues were found while syncing " + conversation.FullPath + " to head revision:", "Issues found");
				}
				else
				{
					viewManager.ReloadViewsForConversation(conversation);
				}

				// The icon is refreshed in both cases to show the file's new state.
				p4IconManager.RefreshIconsForOneFile(treeView.SelectedNode, conversation.FullPath);
			}
		} // syncToHeadRevisionToolStripMenuItem_Click


		private void revertToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ConversationModel conv = (ConversationModel)(treeView.SelectedNode.Tag);

			var errors = new ErrorList();

			// Files open for move are refused before anything is reverted.
			if (FileManager.IsOpenForMove(conv.FullPath))
			{
				MessageBox.Show("Sweet cannot revert a file that has been moved or renamed.\n\n" +
					"If you want to revert, please quit Sweet, revert the move yourself, and the reload Sweet.",
					"Unable to revert", MessageBoxButtons.OK);

				return;
			}

			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				FileManager.Revert(conv.FullPath);

				// If the file still exists after the revert, it is reloaded like a sync. If the
				// revert removed it, the conversation is dropped from the script, its views and
				// the tree, the same steps DeleteConversation takes.
				if (File.Exists(conv.FullPath))
				{
					bool successfullyFullyLoaded = conv.Reload(errors);
					if (errors.Any() || !successfullyFullyLoaded)
						errors.Show("The following issues were found while reverting " + conv.FullPath + ":", "Issues found");
					else
						viewManager.ReloadViewsForConversation(conv);

					p4IconManager.RefreshIconsForOneFile(treeView.SelectedNode, conv.FullPath);
				}
				else
				{
					LoadedScript.DeleteConversation(conv);
					viewManager.RemoveAllConversationViews(conv);
					DeleteTreeNodeForItem(conv);
				}
			}
		} // revertToolStripMenuItem_Click


		/// <summary>
		/// adds a generated conversation Data file to perforce
		/// </summary>
		private void addToPerforceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// Adds the file to source control and refreshes only this node's icon.
				ConversationModel conv = (ConversationModel)(treeView.SelectedNode.Tag);
				FileManager.AddFile(conv.FullPath);
				p4IconManager.RefreshIconsForOneFile(treeView.SelectedNode, conv.FullPath);
			}
		} // END addToPerforceToolStripMenuItem_Click

		/// <summary>
		/// This method collapses the selected node
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void collapseFolderItem_Click(object sender, EventArgs e)
		{
			// Collapse(false) also collapses every descendant, which makes this a "Collapse All"
			// for the subtree.
			this.treeView.SelectedNode.Collapse(false);
		} // END collapseFolderItem_Click


		private void FlushCacheAndRefreshPerforceEvent(object sender, EventArgs e)
		{
			FlushCacheAndRefreshPerforce();
		} // END FlushCacheAndRefreshPerforceEvent


		/// <summary>
		/// Does nothing before Setup. Otherwise it runs a full icon refresh from the conversations
		/// node.
		/// </summary>
		public void FlushCacheAndRefreshPerforce()
		{
			if (LoadedScript != null)
				RefreshAllP4Icons(null, null);
		}


		private void refreshAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Issues collected while rebuilding are shown only if there are any.
			var issues = new ErrorList();
			RefreshLoadedScript(issues);
			if (issues.Any())
				issues.Show("The following issues were find while reloading the project:", "Issues found");
		}


		/// <summary>
		/// Rebuilds the tree from the same ScriptModel object. The language list and its selection
		/// are kept because both Teardown and Setup are told not to touch them. The list's
		/// SelectedIndexChanged handler also stays attached.
		/// </summary>
		private void RefreshLoadedScript(ErrorList issues)
		{
			if (LoadedScript != null)
			{
				var tempScript = LoadedScript;
				Teardown(clearLanguageDropDown: false);
				Setup(tempScript, false);
				FlushCacheAndRefreshPerforce();
			}
		}

		private void ExpandAndUpdateAll(TreeNode rootNode)
		{
			// Using the event AfterExpand, the program attempts to check icons even when
			// the user hasn't requested that (not sure why). We don't want that either.
			// The solution is to remove the event from expanding a node while we expand.
			this.treeView.AfterExpand -= treeView_AfterExpand;
			rootNode.ExpandAll();
			// A single full refresh covers all the nodes just expanded, instead of one AfterExpand
			// refresh per node.
			this.RefreshAllP4Icons(null, null);
			this.treeView.AfterExpand += treeView_AfterExpand;
		}

		private void expandFolderItem_Click(object sender, EventArgs e)
		{
			ExpandAndUpdateAll(this.treeView.SelectedNode);
		}


		private void treeView_DragEnter(object sender, DragEventArgs e)
		{
			// Only a drag of exactly one file whose extension is exactly ".sweet" is accepted. The
			// comparison is case-sensitive, and multi-file drags get no drop effect.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
			{
				// Files are being drag and dropped with the icon attached
				string[] dragged = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (dragged.Length == 1 && Path.GetExtension(dragged[0]) == ".sweet")
					e.Effect = DragDropEffects.All;
				else
					e.Effect = DragDropEffects.None;
			}
		}


		private void treeView_DragDrop(object sender, DragEventArgs e)
		{
			// Only the first dropped path is passed on. DragEnter has already limited accepted
			// drops to one file.
			string[] dragged = (string[])e.Data.GetData(DataFormats.FileDrop);

			if (SweetFileDragAndDropped != null)
				SweetFileDragAndDropped(dragged[0], e);
		}

	    private void convFolderPropertiesMenuItem_Click(object sender, EventArgs e)
	    {
	        TreeNode selectedNode = this.treeView.SelectedNode;
	        // The properties menu item is in the folder menu only, so the Tag is expected to be a
	        // Folder.
	        Folder itemNode = selectedNode.Tag as Folder;

	        G2Debug.Assert(itemNode != null, "Wrong kind of tree node");

	        // show the folder properties window
	        FolderPropertiesWindow fpw = new FolderPropertiesWindow(this, itemNode, LoadedScript);
            // The window is modal and gets this panel, the folder and the script.
            fpw.ShowDialog();
        } //convFolderPropertiesMenuItem_Click

        private void convPropertiesMenuItem_Click(object sender, EventArgs e)
        {
            ConversationModel selectedConversation = this.treeView.SelectedNode.Tag as ConversationModel;

            G2Debug.Assert(selectedConversation != null, "Wrong kind of tree node");

            // show the conversation properties window
            ConversationPropertiesWindow convPW = new ConversationPropertiesWindow(this, selectedConversation, LoadedScript);
            // Like the folder window, this receives the panel, the conversation and the script,
            // and is shown modally.
            convPW.ShowDialog();
        }

		private void ApplyFilter(ErrorList issues)
		{
			// The tree is rebuilt first, so nodes removed by an earlier filter come back before
			// the new filter is applied.
			RefreshLoadedScript(issues);

			// Index 0 is "<no filter>", so the full tree from the rebuild stays as it is.
			if (languageDropDownList.SelectedIndex == 0 || LoadedScript == null)
				return;

			Stack<TreeNode> nodeToVisit = new Stack<TreeNode>(treeView.Nodes.Cast<TreeNode>());
			// Maps the selected display name back to its language code. If no language has that
			// name, the empty string is used.
			string selectedItemCode = LoadedScript.SupportedLanguages
				.FirstOrDefault(x => x.Value == languageDropDownList.SelectedItem as String).Key
				?? String.Empty;

			// A depth-first walk with a stack. Folder nodes push their children and stay in the
			// tree even if they end up empty, and conversation nodes are kept or removed.
			while (!EnumerableUtil.IsEmpty(nodeToVisit))
			{
				TreeNode currentTNode = nodeToVisit.Pop();

				// no conversation node, so it has to be a folder atm
				ConversationModel currentConv = currentTNode.Tag as ConversationModel;

				if (currentConv == null)
				{
					currentTNode.Nodes.Cast<TreeNode>()
							.Run(node => nodeToVisit.Push(node));
					continue;
				}

				// A conversation stays if at least one dialog item has a default-language
				// translation but none in the selected language. If item 1 has default "Hello" and
				// an empty French text, the conversation stays. If every item is translated, it is
				// removed.
				bool hasNoMissingTranslation = true;

				// only conversations with a default translation but no selected translation
				// stay in the treeview
				foreach (DialogItemModel convItem in currentConv.DialogItems)
				{
					if (convItem.ObtainTranslation(LoadedScript.DefaultLanguageCode).IsNullOrEmpty() == false &&
						convItem.ObtainTranslation(selectedItemCode).IsEmpty())
					{
						hasNoMissingTranslation = false;
						break;
					}
				}

				if (hasNoMissingTranslation)
					currentTNode.Remove();
			}

			// The filtered tree is fully expanded and its icons are refreshed, so every remaining
			// conversation is visible.
			ExpandAndUpdateAll(treeView.Nodes[0]);
			treeView.Nodes[0].EnsureVisible();
			treeView.Focus();
		}

		private void languageDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var issues = new ErrorList();
			// Filters the tree, and shows any issues found while rebuilding the project.
			ApplyFilter(issues);
			if (issues.Any())
				issues.Show("The following issues were found while reloading the project to switch language:", "Issues found");
		}

		private void makeTemplateStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			Folder folder = selectedNode.Tag as Folder;
			// The Opening handler disables this item on template-target folders, which the
			// assertion repeats.
			G2Debug.Assert(!(folder is TemplateTargetFolder), "cannot convert a template target folder into a template");

			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				ErrorList issues = new ErrorList();

				// Template constructor will create the data files if they didn't already exist.
				string templatePath = Template.MakeTemplatePathFromFolderPath(folder.FolderPath);
				Template template = new Template(templatePath);

				if (FileManager.IsConnected)
				{
					// When connected, the new template file is added to source control. A failed
					// add records the FileManager errors and abandons the template.
					bool templateFileAddSucceeded = FileManager.AddFile(templatePath);
					if (!templateFileAddSucceeded)
					{
						issues.Add(string.Format("Unable to add {0} to Perforce:\n\t{1}", templatePath, string.Join("\n\t", FileManager.Errors())));
						template = null;
					}
				}
				
				// Save is attempted only if the template survived the add step. A failed save also
				// abandons it.
				if (template != null && template.Save() == false)
				{
					issues.Add(string.Format("Unable to save {0}", templatePath));
					template = null;
				}

				// Either way the tree is not rebuilt here. The success message tells the user to
				// reload the project.
				if (template == null)
					MessageBox.Show("Unable to make this folder a template: " + issues.AllIssues(), "Error creating template", MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
 					MessageBox.Show("***** Live update when assigning templates is not yet implemented, please close and reload the project");
			} // END using (LoadedScript.FileWritesAreInProgress.Set())
		} // makeTemplateStripMenuItem_Click


		/// <summary>
		/// This method does a regen from scratch for a given template in a project, creating all the respective data folders and files.
		/// </summary>
		/// <param name="templateConversation"></param>
		/// <param name="issues"></param>
		/// <returns></returns>
		public void SyncTemplateToTargets(TemplateConversationModel templateConversation, ErrorList issues, ConversationCreateDeleteJournal journalOrNull)
		{
			// The conversation's parent folder is expected to be a TemplateFolder, and its whole
			// folder is synced.
			TemplateFolder templateFolder = LoadedScript.GetParentFolder(templateConversation) as TemplateFolder;
			SyncTemplateToTargets(templateFolder, issues, journalOrNull);
		}


		public void SyncTemplateToTargets(TemplateFolder templateFolder, ErrorList issues, ConversationCreateDeleteJournal journalOrNull)
		{
			// Finds every target item of this template folder and syncs each one from the template
			// folder, using that target's root folder for name suffixes and character classes.
			Template template = LoadedScript.GetTemplate(templateFolder);
			foreach (ITemplateTargetItem targetItem in template.FindTargetItems(LoadedScript, templateFolder))
			{
				var templateTargetRootFolder = LoadedScript.GetTemplateTargetRootFolder(targetItem);
				SyncTemplateFolderRecursive(templateFolder, targetItem as TemplateTargetFolder, templateTargetRootFolder, issues, journalOrNull);
			}
		}


		public void SyncTargetFromTemplate(TemplateTargetFolder targetFolder, ErrorList issues, ConversationCreateDeleteJournal journalOrNull)
		{
			// The reverse direction: the template folder that feeds this target folder is looked
			// up, and then the same recursive sync runs.
			TemplateFolder templateFolder = LoadedScript.FindTemplateFolder(targetFolder);
			var targetRootFolder = LoadedScript.GetTemplateTargetRootFolder(targetFolder);
			SyncTemplateFolderRecursive(templateFolder, targetFolder, targetRootFolder, issues, journalOrNull);
		}


		/// <summary>
		/// Copies all subfolders and conversations from the Template Folder to the template target folder
		/// recursively.
		/// </summary>
		/// <param name="templateFolder"></param>
		/// <param name="targetFolder"></param>
		/// <param name="targetRootFolder"></param>
		/// <param name="issues"></param>
		/// <param name="journalOrNull"></param>
		private void SyncTemplateFolderRecursive(
			TemplateFolder templateFolder,
			TemplateTargetFolder targetFolder,
			TemplateTargetRootFolder targetRootFolder,
			ErrorList issues,
			ConversationCreateDeleteJournal journalOrNull = null)
		{
            // Progress is reported as a fraction and scaled to 0..10000 for the bar. For example,
            // 3 of 8 conversations gives 0.375, which becomes 3750.
            int progressScale = 10000;
            var progressBar = new ProgressBarForm();

            progressBar.Text = string.Format("Synchronizing {0} with {1}...", targetFolder.Name, templateFolder.Name);
			progressBar.ProgressBar.Maximum = progressScale;

			var progress = new ProgressMarshaller();
			progress.ProgressChanged += (object sender, ProgressMarshaller.ProgressChangedEventArgs args) =>
			{
				progressBar.ProgressBar.Value = (int)(args.Progress * progressScale);
			};

			int progressIndex = progress.AddItem(1.0f);

			progressBar.Show();

			// disable the main form while synchronizing
			MainForm.mainForm.Enabled = false;

			try
			{
				// The denominator is the number of conversations below the template folder.
				// SyncTemplateItem increments currentConversationCount once for each template
				// conversation it processes.
				int totalConversationCount = LoadedScript.GetChildConversationsRecursive(templateFolder).Count();
				int currentConversationCount = 0;

				SyncTemplateItemRecursive(templateFolder, targetFolder, targetRootFolder,
					issues, journalOrNull, progress, progressIndex, totalConversationCount, ref currentConversationCount);
			}
			finally
			{
				MainForm.mainForm.Enabled = true;
				progressBar.Hide();
			}
		}

		/// <summary>
		/// Synchronizes an item and its children from a template to a target, recursively.
		/// </summary>
		/// <param name="templateItem"></param>
		/// <param name="targetItem"></param>
		/// <param name="targetRootFolder"></param>
		/// <param name="issues"></param>
		/// <param name="journalOrNull"></param>
		/// <returns></returns>
		void SyncTemplateItemRecursive(
			ITemplateItem templateItem,
			ITemplateTargetItem targetItem,
			TemplateTargetRootFolder targetRootFolder,
			ErrorList issues,
			ConversationCreateDeleteJournal journalOrNull,
			ProgressMarshaller progress,
			int progressIndex,
			int totalConversationCount,
			ref int currentConversationCount)
		{
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// If the template has no character classes, or the target root implements none,
				// every template child belongs in this target. Otherwise a child belongs only when
				// it has no valid classes or shares at least one with the target. With template
				// classes {A,B} and a target implementing {B}, a child limited to {A} is not
				// created (or is deleted), while a child valid for {B} or with no classes is
				// created.
				bool sharedByAllTargets = 
						EnumerableUtil.IsEmpty(LoadedScript.GetTemplate(templateItem).CharacterClasses)
						|| EnumerableUtil.IsEmpty(targetRootFolder.ImplementsCharacterClasses);

				if (templateItem is TemplateFolder)
				{
					TemplateFolder templateFolder = templateItem as TemplateFolder;
					TemplateTargetFolder targetFolder = targetItem as TemplateTargetFolder;

					// The template children are read into a list before the loop body starts
					// creating and deleting target items.
					var childTemplateItems = LoadedScript.GetChildProjectItems(templateFolder).Cast<ITemplateItem>().ToList();
					foreach (var childTemplateItem in childTemplateItems)
					{
						// Target children carry the name suffix of the target root, the same
						// suffix used by ValidateName, paste and rename.
						string childTargetName = targetRootFolder.GetChildObjectNameWithFolderSuffixAppended(childTemplateItem.Name);

						// find the child object child object if it already exists
						IProjectItem preexistingProjectItem = LoadedScript.GetChildProjectItems(targetFolder)
							.FirstOrDefault((IProjectItem item) => item.Name == childTargetName);
						// A same-named item that is not a template target is left untouched. It is
						// reported as an issue, and that child is skipped.
						if (preexistingProjectItem != null && (preexistingProjectItem is ITemplateTargetItem == false))
						{
							issues.Add(string.Format("An item called {0} already exists in {1}. Please delete it and repair the template hierarchy using the Template context menu entry.",
								childTargetName, targetFolder.Name));
							continue;
						}
						ITemplateTargetItem preexistingChildTargetItem = preexistingProjectItem as ITemplateTargetItem;

						// during walk, build up target subtree in target root folder
						if (childTemplateItem is TemplateSubFolder)
						{
							TemplateSubFolder childTemplateSub = (TemplateSubFolder)childTemplateItem;

							bool shouldExist =
								sharedByAllTargets
								|| EnumerableUtil.IsEmpty(childTemplateSub.ValidCharacterClasses)
								|| childTemplateSub.ValidCharacterClasses.Intersect(targetRootFolder.ImplementsCharacterClasses).Any();

							// A missing target folder is created through CreateNewFolder, so the
							// tree node appears at once. If the script returns a folder of another
							// type, the cast gives null and no recursion happens for that child.
							if (shouldExist && preexistingChildTargetItem == null)
								preexistingChildTargetItem = CreateNewFolder(targetFolder, childTargetName) as TemplateTargetFolder;

							else if (!shouldExist && preexistingChildTargetItem != null)
							{
								Folder targetSubfolder = preexistingChildTargetItem as Folder;
								// Conversation names inside the folder are recorded before the
								// folder is deleted, because they cannot be looked up afterwards.
								if (journalOrNull != null)
								{
									foreach (ConversationModel child in LoadedScript.GetChildConversationsRecursive(targetSubfolder))
										journalOrNull.DeletedConversations.Add(child.Name);
								}
								DeleteFolder(targetSubfolder);
								preexistingChildTargetItem = null;
							}

						}
						else if (childTemplateItem is TemplateConversationModel)
						{
							TemplateConversationModel childTemplateConversation = (TemplateConversationModel)childTemplateItem;

							bool shouldExist =
								sharedByAllTargets
								|| EnumerableUtil.IsEmpty(childTemplateConversation.ValidCharacterClasses)
								|| childTemplateConversation.ValidCharacterClasses.Intersect(targetRootFolder.ImplementsCharacterClasses).Any();

							if (shouldExist && preexistingChildTargetItem == null)
							{
								var childNewConversation = childTemplateItem as TemplateConversationModel;
								// A missing target conversation is created with no view and no
								// scrolling, and its name is recorded in the journal.
								preexistingChildTargetItem = AddNewConversation(targetFolder, childTargetName, childNewConversation.ConversationType, false, false)
									as TemplateTargetConversationModel;

								if (journalOrNull != null)
									journalOrNull.CreatedConversations.Add(preexistingChildTargetItem.Name);
							}
							else if (!shouldExist && preexistingChildTargetItem != null)
							{
								// An unwanted target conversation is recorded and then deleted
								// from the script, its views and the tree.
								if (journalOrNull != null)
									journalOrNull.DeletedConversations.Add(preexistingChildTargetItem.Name);
								DeleteConversation(preexistingChildTargetItem as ConversationModel);
								preexistingChildTargetItem = null;
							}

						}

						// Recursion continues only for children that exist in the target after
						// this step. A deleted or skipped child's subtree is not visited.
						if (preexistingChildTargetItem != null)
						{
							SyncTemplateItemRecursive(childTemplateItem, preexistingChildTargetItem, targetRootFolder,
								issues, journalOrNull, progress, progressIndex, totalConversationCount, ref currentConversationCount);
						}

					} // END foreach(var childTemplateItem in childTemplateItems)
				} // END processing templateFolder children

				// This item's own properties are copied after its children are handled, so a
				// folder's settings are applied after its contents exist.
				SyncTemplateItem(templateItem, targetItem, progress, progressIndex, totalConversationCount, ref currentConversationCount);

				// allow UI to update (because creating a conversation is an intensive background thread process that briefly
				// yields control back to the main UI thread).
				Application.DoEvents();

			}
		} // END SyncTemplateItemRecursive


		/// <summary>
		/// Copies over the properties of the template item to the target.
		/// The translations are not copied over.
		/// </summary>
		/// <param name="templateItem"></param>
		/// <param name="targetItem"></param>
		private static void SyncTemplateItem(
			ITemplateItem templateItem, 
			ITemplateTargetItem targetItem, 
			ProgressMarshaller progress, 
			int progressIndex,
			int totalConversationCount,
			ref int currentConversationCount)
		{
			// Copies settings, not content. A subfolder gets its play-event flag, container type
			// and actor-mixer flag. A conversation gets its play-event flag, container type and
			// the Action of its first dialog item. Template folders that are not subfolders have
			// no settings to copy.
			if (templateItem is TemplateSubFolder)
			{
				TemplateSubFolder templateSubFolder = (TemplateSubFolder)templateItem;
				TemplateTargetSubFolder targetSubFolder = (TemplateTargetSubFolder)targetItem;

				targetSubFolder.RalbetroPlayEvent.ShouldExist = templateSubFolder.RalbetroPlayEvent.ShouldExist;
				targetSubFolder.RalbetroActorMixerContainerType = templateSubFolder.RalbetroActorMixerContainerType;
				targetSubFolder.RalbetroActorMixer.ShouldExist = templateSubFolder.RalbetroActorMixer.ShouldExist;
			}
			else if (templateItem is TemplateConversationModel)
			{
				TemplateConversationModel templateConversation = (TemplateConversationModel)templateItem;
				TemplateTargetConversationModel targetConversation = (TemplateTargetConversationModel)targetItem;

				targetConversation.RalbetroPlayEvent.ShouldExist = templateConversation.RalbetroPlayEvent.ShouldExist;
				targetConversation.RalbetroActorMixerContainerType = templateConversation.RalbetroActorMixerContainerType;

				if (templateConversation.DialogItems.Any())
				{
					// A blank Action in the template's first dialog item leaves the target alone.
					// Otherwise the target's first item receives it, and an item is created if the
					// target has none.
					string actionTypeInTemplate = templateConversation.DialogItems.FirstOrDefault().Action;
					if (!actionTypeInTemplate.IsNullOrWhiteSpace())
					{
						DialogItemModel dialogItem = targetConversation.DialogItems.FirstOrDefault();
						if (dialogItem == null)
							dialogItem = targetConversation.AddNewDialogItem(true);

						dialogItem.Action = actionTypeInTemplate;
					}
				}

				// Progress counts template conversations, matching the total computed in
				// SyncTemplateFolderRecursive.
				currentConversationCount++;
				if (progress != null)
				{
					progress.UpdateProgress(progressIndex, (float)currentConversationCount / (float)totalConversationCount);
				}
			}
		} // END SyncTemplateItem(ITemplateItem templateItem, ITemplateTargetItem targetItem)

		/// <summary>
		/// Applies the given action to the template's targets.  There is no guarantee that
		/// a corresponding piece of the target structure exists for templateFolders with missing
		/// problems. This is acceptible, however, because we only apply actions that operate on 
		/// existing tree elements.
		/// 
		/// For example, this method could be used to 
		/// sync new targets, or delete targets, etc.  To solve the problem with conversations with missing
		/// targets, however, other code must be written to add conversations as it recursively processes.
		/// </summary>
		/// <param name="templateItem"></param>
		/// <param name="action"></param>
		public void ApplyTemplateAction(ITemplateItem templateItem, Action<Template, ITemplateTargetItem, TemplateTargetRootFolder> action)
		{
			// The target list is built once. When it is empty, the action never runs and no
			// progress bar appears.
			Template template = LoadedScript.GetTemplate(templateItem);
			List<ITemplateTargetItem> targetItems = template.FindTargetItems(LoadedScript, templateItem).ToList();

			// only show progress bar if there are targets to apply changes to
			ProgressBarForm progressBar = null;
			if (targetItems.Count > 0)
			{
				progressBar = new ProgressBarForm();

				progressBar.ProgressBar.Minimum = 0;
				// The bar runs from 0 to one less than the target count, and PerformStep moves it
				// one step after each action.
				progressBar.ProgressBar.Maximum = targetItems.Count - 1;
				progressBar.ProgressBar.Step = 1;
				progressBar.Text = "Applying to template targets...";

				progressBar.Show();

				// The wait cursor stays for the whole loop. DoEvents lets the window repaint once
				// after the last action.
				using (WaitCursor.Show(this))
				{
					foreach (var targetItem in targetItems)
					{
						var targetRootFolder = LoadedScript.GetTemplateTargetRootFolder(targetItem);
						action(template, targetItem, targetRootFolder);

						if (progressBar != null)
							progressBar.ProgressBar.PerformStep();
					}

					Application.DoEvents();
				}

				if (progressBar != null)
					progressBar.Close();
			}

		} // END ApplyTemplateAction


		private void deleteTemplateMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			TemplateRootFolder templateRootFolder = selectedNode.Tag as TemplateRootFolder;
			// Only a template root folder gets here, because the Opening handler enables Delete
			// Template only for it.
			var template = templateRootFolder.Template;

			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// Deletes the template file through FileManager. The tree keeps its template icons
				// until the project is reloaded, as the message says.
				FileManager.DeleteFile(template.FullPathToTemplateFile);

				MessageBox.Show("**** Live clear of template is not supported, please close and reload the project");
			}
		} // deleteTemplateMenuItem_Click


		private void linkTemplateMenuItem_Click(object sender, EventArgs e)
		{
			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				TreeNode selectedTreeNode = this.treeView.SelectedNode;
				// The selected node's display path is turned into a logical path. The current
				// template is the first one whose TargetPaths contains that path, or null.
				string targetRootLogicalPath = LoadedScript.GetLogicalPathFromTreeNodePath(selectedTreeNode.FullPath);

				Folder selectedFolder = LoadedScript.GetFolderByLogicalPath(targetRootLogicalPath);

				Template selectedTemplate = LoadedScript.Templates
					.FirstOrDefault(t => t.TargetPaths.Contains(targetRootLogicalPath));

				TemplateBrowser.TemplateBrowser browser =
					new TemplateBrowser.TemplateBrowser(LoadedScript.Templates, selectedTemplate);

				DialogResult result = browser.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					var newTemplateChoice = browser.SelectedTemplate;
					// Nothing changes when the user confirms the current choice, but the reload
					// message below is still shown.
					if (newTemplateChoice != selectedTemplate)
					{
						var createDeleteJournal = new ConversationCreateDeleteJournal();
						var issues = new ErrorList();

						treeView.BeginUpdate();

						if (selectedTemplate != null)
						{
							// An existing link is removed first. The node is then retagged with
							// the folder the script returns, and that folder becomes the base for
							// the new link.
							var deletedTemplateRootFolder = LoadedScript.RemoveTemplateLinkage(selectedTemplate, (TemplateTargetRootFolder)selectedFolder, issues);
							selectedTreeNode.Tag = deletedTemplateRootFolder;
							selectedTreeNode.ImageKey = GetImageKeyForProjectItem(deletedTemplateRootFolder);
							selectedTreeNode.SelectedImageKey = GetImageKeyForProjectItem(deletedTemplateRootFolder);
							selectedFolder = deletedTemplateRootFolder;
						}
						if (newTemplateChoice != null)
						{
							// The new link returns the target root folder. The template root is
							// then synced into it, with the same folder acting as both target and
							// root.
							var newTemplateTargetRootFolder = LoadedScript.SetTemplateLinkage(newTemplateChoice, selectedFolder, issues);
							selectedTreeNode.Tag = newTemplateTargetRootFolder;
							selectedTreeNode.ImageKey = GetImageKeyForProjectItem(newTemplateTargetRootFolder);
							selectedTreeNode.SelectedImageKey = GetImageKeyForProjectItem(newTemplateTargetRootFolder);
							TemplateRootFolder templateRootFolder = LoadedScript.GetTemplateRootFolder(newTemplateChoice);
							// NOTE: because newtarget == existingtarget, there's actually no work to do moving target items around. We only need to add
							// template items to the target.
							SyncTemplateFolderRecursive(templateRootFolder, newTemplateTargetRootFolder, newTemplateTargetRootFolder, issues, createDeleteJournal);
						}
						
						treeView.EndUpdate();

						issues.ShowIfNonEmpty("The following issues were encountered while reconciling templates with this folder:", "Issues found while reconciling templates");
						createDeleteJournal.ShowIfNonEmpty();
						// After relinking, the script is saved asynchronously.
						LoadedScript.SaveToFileAsync(null);
					}
					MessageBox.Show("*** Live updating of template icons and nodes is not implemented, please close and reload the project");
				} // END if(result == DialogResult.OK)
			} // END using (LoadedScript.FileWritesAreInProgress.Set())
		} // linkTemplateMenuItem_Click



		private void repairTargetsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Folder selectedFolder = this.treeView.SelectedNode.Tag as Folder;
			G2Debug.Assert(selectedFolder is TemplateRootFolder || selectedFolder is TemplateTargetRootFolder,
				"folder has wrong type, must be template root or target root");

			Template template;
			TemplateRootFolder templateRootFolder;
			IEnumerable<string> targetRootLogicalPaths;
			
			// For a template root, every target path of its template is repaired. For a target
			// root, only its own logical path is repaired.
			if (selectedFolder is TemplateRootFolder)
			{
				templateRootFolder = selectedFolder as TemplateRootFolder;
				template = templateRootFolder.Template;
				targetRootLogicalPaths = template.TargetPaths;
			}
			else
			{
				template = LoadedScript.GetTemplate(selectedFolder as TemplateTargetRootFolder);
				templateRootFolder = LoadedScript.GetTemplateRootFolder(template);
				targetRootLogicalPaths = new List<string>() { LoadedScript.GetLogicalPath(selectedFolder) };
			}

			ConversationCreateDeleteJournal createDeleteJournal = new ConversationCreateDeleteJournal();
			ErrorList issues = new ErrorList();

			using (LoadedScript.FileWritesAreInProgress.Set())
			{
				// Each path is resolved back to its target root folder, and the full template root
				// is synced into it. All issues and journal entries are shown once at the end.
				foreach (string logicalPath in targetRootLogicalPaths)
				{
					TemplateTargetRootFolder targetRootFolder = LoadedScript.GetFolderByLogicalPath(logicalPath) as TemplateTargetRootFolder;
					SyncTemplateFolderRecursive(templateRootFolder, targetRootFolder, targetRootFolder, issues, createDeleteJournal);
				}
			}

			issues.ShowIfNonEmpty("While repairing targets, the following issues were found:", "Issues found while repairing template targets");
			createDeleteJournal.ShowIfNonEmpty();

		} // repairTargetsToolStripMenuItem_Click



		public TreeNode FindTreeNodeForItem(IProjectItem item)
		{
			// Compares Tag by reference in breadth-first order and returns the first match, or
			// null when no node holds the item.
			return AllTreeNodes.FirstOrDefault(node => node.Tag == item);
		}


		private void FolderSoundTagToolStripComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// The menu is closed before the confirmation box opens.
			this.folderContextMenu.Close();
			TreeNode selectedNode = this.treeView.SelectedNode;
			string selectedItem = this.folderSoundTagToolStripComboBox.SelectedItem as string;

			SetSoundTagRecursive(selectedNode, selectedItem);

			// reset the combobox without firing the event
			folderSoundTagToolStripComboBox.SelectedIndexChanged -= FolderSoundTagToolStripComboBoxSelectedIndexChanged;
			folderSoundTagToolStripComboBox.SelectedIndex = -1;
			folderSoundTagToolStripComboBox.SelectedIndexChanged += FolderSoundTagToolStripComboBoxSelectedIndexChanged;
		}


		/// <summary>
		/// Works like the folder version. Starting from a conversation node, only that conversation
		/// is tagged.
		/// </summary>
		private void ConversationSoundTagToolStripComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			this.conversationContextMenu.Close();
			TreeNode selectedNode = this.treeView.SelectedNode;
			string selectedItem = this.conversationSoundTagToolStripComboBox.SelectedItem as string;

			SetSoundTagRecursive(selectedNode, selectedItem);

			// reset the combobox without firing the event
			conversationSoundTagToolStripComboBox.SelectedIndexChanged -= ConversationSoundTagToolStripComboBoxSelectedIndexChanged;
			conversationSoundTagToolStripComboBox.SelectedIndex = -1;
			conversationSoundTagToolStripComboBox.SelectedIndexChanged += ConversationSoundTagToolStripComboBoxSelectedIndexChanged;
		}

		private void SetSoundTagRecursive(TreeNode startNode, string soundTagToApply)
		{
			string logicalPath = LoadedScript.GetLogicalPathFromTreeNodePath(startNode.FullPath);

			// The confirmation defaults to No.
			DialogResult shouldApplyBatch = MessageBox.Show(
				string.Format(
					"This will set the sound tag to {0} for all dialog lines in {1}. Do you want to continue?",
					soundTagToApply, logicalPath),
				"Batch Properties",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if (shouldApplyBatch == DialogResult.No)
				return;

			WalkTree(startNode,
				conversation =>
				{
					// Only Conversation-type conversations are changed. Other types such as Menu
					// Text keep their dialog items' sound tags.
					if (conversation.ConversationType == ConversationModel.ConversationTypeEnum.Conversation)
					{
						foreach (DialogItemModel dialogItem in conversation.DialogItems)
						{
							dialogItem.SoundTagName = soundTagToApply;
						}
					}				
				},
				null
				);
		}

		/// <summary>
		/// Turns on the conversation-level play event for every conversation under the selected
		/// node.
		/// </summary>
		private void folderDialogPlayEventONToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			string logicalPath = LoadedScript.GetLogicalPathFromTreeNodePath(selectedNode.FullPath);

			DialogResult shouldApplyBatch = MessageBox.Show(
				string.Format(
					"This will create play events for all conversations in {0}. Do you want to continue?",
					logicalPath),
				"Batch Properties",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if (shouldApplyBatch == DialogResult.No)
				return;

			WalkTree(selectedNode,
				conversation => conversation.RalbetroPlayEvent.ShouldExist = true,
				null
				);
		} // folderDialogPlayEventONToolStripMenuItem_Click

		/// <summary>
		/// Turns off the conversation-level play event for every conversation under the selected
		/// node.
		/// </summary>
		private void folderDialogPlayEventOFFToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			string logicalPath = LoadedScript.GetLogicalPathFromTreeNodePath(selectedNode.FullPath);

			DialogResult shouldApplyBatch = MessageBox.Show(
				string.Format(
					"This will delete play events for all conversations in {0}. Do you want to continue?",
					logicalPath),
				"Batch Properties",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if (shouldApplyBatch == DialogResult.No)
				return;

			WalkTree(selectedNode, conversation => conversation.RalbetroPlayEvent.ShouldExist = false, null);
		} // folderDialogPlayEventOFFToolStripMenuItem_Click

		/// <summary>
		/// Unlike the conversation-level items, this sets the play-event flag on each dialog line
		/// of every conversation below the node.
		/// </summary>
		private void folderLinePlayEventsONToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			string logicalPath = LoadedScript.GetLogicalPathFromTreeNodePath(selectedNode.FullPath);

			DialogResult shouldApplyBatch = MessageBox.Show(
				string.Format(
					"This will enable play events for all dialog lines in all conversations in {0}. Do you want to continue?",
					logicalPath),
				"Batch Properties",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if (shouldApplyBatch == DialogResult.No)
				return;

			WalkTree(selectedNode,
				conversation =>
				{
					foreach (DialogItemModel item in conversation.DialogItems)
						item.RalbetroPlayEvent.ShouldExist = true;
				},
				null
				);
		} // folderLinePlayEventsONToolStripMenuItem_Click

		/// <summary>
		/// Clears the per-line play-event flag on every dialog line below the node.
		/// </summary>
		private void folderLinePlayEventsOFFToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			string logicalPath = LoadedScript.GetLogicalPathFromTreeNodePath(selectedNode.FullPath);

			DialogResult shouldApplyBatch = MessageBox.Show(
				string.Format(
					"This will disable play events for all dialog lines in all conversations in {0}. Do you want to continue?",
					logicalPath),
				"Batch Properties",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if (shouldApplyBatch == DialogResult.No)
				return;

			WalkTree(selectedNode,
				conversation =>
				{
					foreach (DialogItemModel item in conversation.DialogItems)
						item.RalbetroPlayEvent.ShouldExist = false;
				}, null);
		} // folderLinePlayEventsOFFToolStripMenuItem_Click
		

		private void syncWithRalbetroToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TreeNode selectedNode = this.treeView.SelectedNode;
			Folder folder = selectedNode.Tag as Folder;
			// Passes the script and the selected folder to RalbetroSync.
			RalbetroSync.Sync(LoadedScript, folder);
		}


		private void conversationGenerateTextToSpeechWavFilesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var conversation = treeView.SelectedNode.Tag as ConversationModel;
			// A single conversation is wrapped in an array so it goes through the same window as a
			// folder's conversations.
			GenerateTextToSpeechWavFiles(new ConversationModel[] { conversation });
		}


		private void folderGenerateTextToSpeechWavFilesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var folder = treeView.SelectedNode.Tag as Folder;

			// The folder's conversations, including those in subfolders, are passed on.
			GenerateTextToSpeechWavFiles(LoadedScript.GetChildConversationsRecursive(folder));
		}

		private void GenerateTextToSpeechWavFiles(IEnumerable<ConversationModel> conversations)
		{
			var window = new SpeechGenerationWindow(LoadedScript, conversations);

			// The dialog opens only when Init succeeds.
			if (window.Init())
				window.ShowDialog();
		}

		#region Helper Methods

		/// <summary>
		/// This will walk the TreeNode tree and either run the conversation action or the folder action on each node. 
		/// The tree is walked breadth first.
		/// This method is separated out from the others so it can be reused for different actions. 
		/// It currently executes asynchronously and with a progress bar to remain responsive to the user.
		/// </summary>
		/// <param name="startNode"></param>
		/// <param name="conversationActionOrNull"></param>
		/// <param name="folderActionOrNull"></param>
		private void WalkTree(TreeNode startNode, Action<ConversationModel> conversationActionOrNull, Action<Folder> folderActionOrNull)
		{
			// The progress maximum is every node below startNode plus startNode itself, and the
			// worker reports one step for each visited node. A folder with two conversations gives
			// a maximum of 3.
			int nodeCount = startNode.GetNodeCount(includeSubTrees: true) + 1;
			MainForm.mainForm.RunAsyncWithProgress(
				(object sender, DoWorkEventArgs args) =>
				{
					var worker = sender as BackgroundWorker;
					Queue<TreeNode> nodesToVisit = new Queue<TreeNode>();
					nodesToVisit.Enqueue(startNode);
					int counter = 0;
					while (nodesToVisit.Any())
					{
						var currentTNode = nodesToVisit.Dequeue();

						// Conversation nodes are leaves here. Only folder nodes add their children
						// to the queue.
						if (currentTNode.Tag is ConversationModel)
						{
							var conversation = currentTNode.Tag as ConversationModel;
							if (conversationActionOrNull != null)
							{
								conversationActionOrNull(conversation);
							}			
						}
						else
						{
							var folder = currentTNode.Tag as Folder;
							// Non-conversation tags are expected to be folders. A null folder is
							// passed to folderActionOrNull after the debug assertion.
							G2Debug.Assert(folder != null, "Node tag has unexpected type");

							if (folderActionOrNull != null)
							{
								folderActionOrNull(folder);
							}

							foreach (TreeNode childNode in currentTNode.Nodes)
							{
								nodesToVisit.Enqueue(childNode);
							}
						}

						counter++;
						// The running count is reported after each node, whatever its type.
						worker.ReportProgress(counter);
					} // END user/rendering processing
					return;
				},
				ProgressBarStyle.Continuous,
				"Applying...",
				nodeCount,
				false,
				"Stop"
				);
		}

		/// <summary>
		/// Sorts only the parent's direct children, by text with string.Compare, which is
		/// culture-sensitive. It clears and re-adds the nodes rather than sorting in place.
		/// </summary>
		private static void SortChildren(TreeNode parent)
		{
			// copy the array to leave the underlying one untouched
			var items = new List<TreeNode>(parent.Nodes.Cast<TreeNode>());

			items.Sort((TreeNode a, TreeNode b) =>
				{
					return string.Compare(a.Text, b.Text);
				});
			
			parent.Nodes.Clear();
			parent.Nodes.AddRange(items.ToArray());
		}

			#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Every node's Tag is a Folder or ConversationModel, except the script node, which has no
		/// Tag.
		/// </summary>
		private System.Windows.Forms.TreeView treeView;
		/// <summary>
		/// Image names are set in InitializeComponent. Folder and conversation nodes use the icon
		/// key constants, and the script node uses "SolutionExplorer".
		/// </summary>
		private System.Windows.Forms.ImageList treeNodeIcons;
		private System.Windows.Forms.ContextMenuStrip solExpFolderContextMenu;
		private System.Windows.Forms.ToolStripMenuItem addConversationToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip solExpConversationContextMenu;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newListViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem deleteConversationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cloneConversationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renameConversationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addNewSubFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem renameFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteFolderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem syncToHeadRevisionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem revertToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addToPerforceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem collapseFolderItem;
		private System.Windows.Forms.ContextMenuStrip solExplorerScriptContextMenu;
		private System.Windows.Forms.ToolStripMenuItem scriptContextMenuRefreshPerforceStatus;
		private System.Windows.Forms.ToolStripMenuItem refreshAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem expandFolderItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem convPropertiesMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem convFolderPropertiesMenuItem;
		private System.Windows.Forms.Label showMissingLabel;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		/// <summary>
		/// Index 0 is always "&lt;no filter&gt;". The following entries are language display names
		/// in SupportedLanguages order.
		/// </summary>
		private System.Windows.Forms.ComboBox languageDropDownList;
		private System.Windows.Forms.ToolStripMenuItem templateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem makeTemplateStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteTemplateMenuItem;
		private System.Windows.Forms.ToolStripMenuItem linkTemplateMenuItem;
		private System.Windows.Forms.ToolStripMenuItem folderBatchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem folderDialogPlayEventONToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem folderDialogPlayEventOFFToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem folderLinePlayEventsONToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem folderLinePlayEventsOFFToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripComboBox folderSoundTagToolStripComboBox;
		private System.Windows.Forms.ToolStripMenuItem syncWithRalbetroToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
		private System.Windows.Forms.ToolStripMenuItem repairTargetsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem folderSoundTagsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem conversationBatchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem conversationSoundTagToolStripMenuItem;
		private System.Windows.Forms.ToolStripComboBox conversationSoundTagToolStripComboBox;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
		private System.Windows.Forms.ToolStripMenuItem folderGenerateTextToSpeechToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem conversationGenerateTextToSpeechToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;

		/// <summary>
		/// Builds the controls and menus and connects their handlers. The tree's click,
		/// double-click, drag and key events and the folder menu's Opening event are wired here.
		/// The language list's SelectedIndexChanged is not wired here, because Setup attaches it.
		/// Both Rename items use RenameFolderContextualClick.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SolutionExplorer));
			this.treeView = new System.Windows.Forms.TreeView();
			this.treeNodeIcons = new System.Windows.Forms.ImageList(this.components);
			this.solExpFolderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addConversationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addNewSubFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.templateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.makeTemplateStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteTemplateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.linkTemplateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.repairTargetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.expandFolderItem = new System.Windows.Forms.ToolStripMenuItem();
			this.collapseFolderItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.renameFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.folderBatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.folderDialogPlayEventONToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.folderDialogPlayEventOFFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.folderLinePlayEventsONToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.folderLinePlayEventsOFFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.folderSoundTagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.folderSoundTagToolStripComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.syncWithRalbetroToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
			this.convFolderPropertiesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.solExpConversationContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newListViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.cloneConversationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameConversationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteConversationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.syncToHeadRevisionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.revertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addToPerforceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.conversationBatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.conversationSoundTagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.conversationSoundTagToolStripComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.convPropertiesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.solExplorerScriptContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.scriptContextMenuRefreshPerforceStatus = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.languageDropDownList = new System.Windows.Forms.ComboBox();
			this.showMissingLabel = new System.Windows.Forms.Label();
			this.folderGenerateTextToSpeechToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.conversationGenerateTextToSpeechToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
			this.solExpFolderContextMenu.SuspendLayout();
			this.solExpConversationContextMenu.SuspendLayout();
			this.solExplorerScriptContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.treeView.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.treeNodeIcons;
			this.treeView.Location = new System.Drawing.Point(0, 37);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new System.Drawing.Size(292, 270);
			this.treeView.TabIndex = 0;
			this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.NodeMouseClick);
			this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.NodeMouseDoubleClick);
			this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
			this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView_DragEnter);
			this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SolutionExplorer_KeyDown);
			// 
			// treeNodeIcons
			// 
			this.treeNodeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeNodeIcons.ImageStream")));
			this.treeNodeIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.treeNodeIcons.Images.SetKeyName(0, "SolutionExplorer");
			this.treeNodeIcons.Images.SetKeyName(1, "ClosedFolder");
			this.treeNodeIcons.Images.SetKeyName(2, "OpenFolder");
			this.treeNodeIcons.Images.SetKeyName(3, "File");
			this.treeNodeIcons.Images.SetKeyName(4, "OutOfSyncFile");
			this.treeNodeIcons.Images.SetKeyName(5, "OpenForEditFile");
			this.treeNodeIcons.Images.SetKeyName(6, "AddedFile");
			this.treeNodeIcons.Images.SetKeyName(7, "MovedFile");
			this.treeNodeIcons.Images.SetKeyName(8, "LocalFile");
			this.treeNodeIcons.Images.SetKeyName(9, "File-Barks");
			this.treeNodeIcons.Images.SetKeyName(10, "OutOfSyncFile-Barks");
			this.treeNodeIcons.Images.SetKeyName(11, "OpenForEditFile-Barks");
			this.treeNodeIcons.Images.SetKeyName(12, "AddedFile-Barks");
			this.treeNodeIcons.Images.SetKeyName(13, "LocalFile-Barks");
			this.treeNodeIcons.Images.SetKeyName(14, "File-Menu");
			this.treeNodeIcons.Images.SetKeyName(15, "OutOfSyncFile-Menu");
			this.treeNodeIcons.Images.SetKeyName(16, "OpenForEditFile-Menu");
			this.treeNodeIcons.Images.SetKeyName(17, "AddedFile-Menu");
			this.treeNodeIcons.Images.SetKeyName(18, "LocalFile-Menu");
			this.treeNodeIcons.Images.SetKeyName(19, "OpenForEditByAnotherFile");
			this.treeNodeIcons.Images.SetKeyName(20, "OpenForEditByAnotherFile-Menu");
			this.treeNodeIcons.Images.SetKeyName(21, "Folder");
			this.treeNodeIcons.Images.SetKeyName(22, "TemplateFolder");
			this.treeNodeIcons.Images.SetKeyName(23, "ReferenceFolder");
			this.treeNodeIcons.Images.SetKeyName(24, "TemplateConversation");
			this.treeNodeIcons.Images.SetKeyName(25, "ReferenceConversation");
			// 
			// solExpFolderContextMenu
			// 
			this.solExpFolderContextMenu.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.solExpFolderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addConversationToolStripMenuItem,
			this.addNewSubFolderToolStripMenuItem,
			this.toolStripSeparator6,
			this.templateToolStripMenuItem,
			this.toolStripSeparator5,
			this.expandFolderItem,
			this.collapseFolderItem,
			this.toolStripSeparator2,
			this.renameFolderToolStripMenuItem,
			this.deleteFolderToolStripMenuItem,
			this.pasteToolStripMenuItem,
			this.toolStripSeparator4,
			this.folderBatchToolStripMenuItem,
			this.syncWithRalbetroToolStripMenuItem,
			this.folderGenerateTextToSpeechToolStripMenuItem,
			this.toolStripSeparator12,
			this.convFolderPropertiesMenuItem});
			this.solExpFolderContextMenu.Name = "solExpFolderContextMenu";
			this.solExpFolderContextMenu.Size = new System.Drawing.Size(262, 298);
			this.solExpFolderContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.solExpConvFolderContextMenu_Opening);
			// 
			// addConversationToolStripMenuItem
			// 
			this.addConversationToolStripMenuItem.Name = "addConversationToolStripMenuItem";
			this.addConversationToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.addConversationToolStripMenuItem.Text = "Add New Conversation";
			this.addConversationToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.AddConversationContextualFolderClick);
			// 
			// addNewSubFolderToolStripMenuItem
			// 
			this.addNewSubFolderToolStripMenuItem.Name = "addNewSubFolderToolStripMenuItem";
			this.addNewSubFolderToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.addNewSubFolderToolStripMenuItem.Text = "Add New Folder";
			this.addNewSubFolderToolStripMenuItem.Click += new System.EventHandler(this.AddNewSubFolderContextualClick);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(258, 6);
			// 
			// templateToolStripMenuItem
			// 
			this.templateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.makeTemplateStripMenuItem,
			this.deleteTemplateMenuItem,
			this.linkTemplateMenuItem,
			this.toolStripSeparator9,
			this.repairTargetsToolStripMenuItem});
			this.templateToolStripMenuItem.Name = "templateToolStripMenuItem";
			this.templateToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.templateToolStripMenuItem.Text = "Template";
			// 
			// makeTemplateStripMenuItem
			// 
			this.makeTemplateStripMenuItem.Name = "makeTemplateStripMenuItem";
			this.makeTemplateStripMenuItem.Size = new System.Drawing.Size(162, 22);
			this.makeTemplateStripMenuItem.Text = "Make Template";
			this.makeTemplateStripMenuItem.Click += new System.EventHandler(this.makeTemplateStripMenuItem_Click);
			// 
			// deleteTemplateMenuItem
			// 
			this.deleteTemplateMenuItem.Name = "deleteTemplateMenuItem";
			this.deleteTemplateMenuItem.Size = new System.Drawing.Size(162, 22);
			this.deleteTemplateMenuItem.Text = "Delete Template";
			this.deleteTemplateMenuItem.Click += new System.EventHandler(this.deleteTemplateMenuItem_Click);
			// 
			// linkTemplateMenuItem
			// 
			this.linkTemplateMenuItem.Name = "linkTemplateMenuItem";
			this.linkTemplateMenuItem.Size = new System.Drawing.Size(162, 22);
			this.linkTemplateMenuItem.Text = "Link to Template...";
			this.linkTemplateMenuItem.Click += new System.EventHandler(this.linkTemplateMenuItem_Click);
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(159, 6);
			// 
			// repairTargetsToolStripMenuItem
			// 
			this.repairTargetsToolStripMenuItem.Name = "repairTargetsToolStripMenuItem";
			this.repairTargetsToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
			this.repairTargetsToolStripMenuItem.Text = "Repair Targets";
			this.repairTargetsToolStripMenuItem.Click += new System.EventHandler(this.repairTargetsToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(258, 6);
			// 
			// expandFolderItem
			// 
			this.expandFolderItem.Name = "expandFolderItem";
			this.expandFolderItem.Size = new System.Drawing.Size(261, 22);
			this.expandFolderItem.Text = "Expand All";
			this.expandFolderItem.Click += new System.EventHandler(this.expandFolderItem_Click);
			// 
			// collapseFolderItem
			// 
			this.collapseFolderItem.Name = "collapseFolderItem";
			this.collapseFolderItem.Size = new System.Drawing.Size(261, 22);
			this.collapseFolderItem.Text = "Collapse All";
			this.collapseFolderItem.Click += new System.EventHandler(this.collapseFolderItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(258, 6);
			// 
			// renameFolderToolStripMenuItem
			// 
			this.renameFolderToolStripMenuItem.Name = "renameFolderToolStripMenuItem";
			this.renameFolderToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.renameFolderToolStripMenuItem.Text = "Rename";
			this.renameFolderToolStripMenuItem.Click += new System.EventHandler(this.RenameFolderContextualClick);
			// 
			// deleteFolderToolStripMenuItem
			// 
			this.deleteFolderToolStripMenuItem.Name = "deleteFolderToolStripMenuItem";
			this.deleteFolderToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.deleteFolderToolStripMenuItem.Text = "Delete";
			this.deleteFolderToolStripMenuItem.Click += new System.EventHandler(this.DeleteFolderContextualClick);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.pasteToolStripMenuItem.Text = "Paste";
			this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(258, 6);
			// 
			// folderBatchToolStripMenuItem
			// 
			this.folderBatchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.folderDialogPlayEventONToolStripMenuItem,
			this.folderDialogPlayEventOFFToolStripMenuItem,
			this.toolStripSeparator7,
			this.folderLinePlayEventsONToolStripMenuItem,
			this.folderLinePlayEventsOFFToolStripMenuItem,
			this.toolStripSeparator8,
			this.folderSoundTagsToolStripMenuItem,
			this.folderSoundTagToolStripComboBox});
			this.folderBatchToolStripMenuItem.Name = "folderBatchToolStripMenuItem";
			this.folderBatchToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.folderBatchToolStripMenuItem.Text = "Batch";
			// 
			// folderDialogPlayEventONToolStripMenuItem
			// 
			this.folderDialogPlayEventONToolStripMenuItem.Name = "folderDialogPlayEventONToolStripMenuItem";
			this.folderDialogPlayEventONToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.folderDialogPlayEventONToolStripMenuItem.Text = "Conversation Play Event ON";
			this.folderDialogPlayEventONToolStripMenuItem.Click += new System.EventHandler(this.folderDialogPlayEventONToolStripMenuItem_Click);
			// 
			// folderDialogPlayEventOFFToolStripMenuItem
			// 
			this.folderDialogPlayEventOFFToolStripMenuItem.Name = "folderDialogPlayEventOFFToolStripMenuItem";
			this.folderDialogPlayEventOFFToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.folderDialogPlayEventOFFToolStripMenuItem.Text = "Conversation Play Event OFF";
			this.folderDialogPlayEventOFFToolStripMenuItem.Click += new System.EventHandler(this.folderDialogPlayEventOFFToolStripMenuItem_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(217, 6);
			// 
			// folderLinePlayEventsONToolStripMenuItem
			// 
			this.folderLinePlayEventsONToolStripMenuItem.Name = "folderLinePlayEventsONToolStripMenuItem";
			this.folderLinePlayEventsONToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.folderLinePlayEventsONToolStripMenuItem.Text = "Line Play Events ON";
			this.folderLinePlayEventsONToolStripMenuItem.Click += new System.EventHandler(this.folderLinePlayEventsONToolStripMenuItem_Click);
			// 
			// folderLinePlayEventsOFFToolStripMenuItem
			// 
			this.folderLinePlayEventsOFFToolStripMenuItem.Name = "folderLinePlayEventsOFFToolStripMenuItem";
			this.folderLinePlayEventsOFFToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.folderLinePlayEventsOFFToolStripMenuItem.Text = "Line Play Events OFF";
			this.folderLinePlayEventsOFFToolStripMenuItem.Click += new System.EventHandler(this.folderLinePlayEventsOFFToolStripMenuItem_Click);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(217, 6);
			// 
			// folderSoundTagsToolStripMenuItem
			// 
			this.folderSoundTagsToolStripMenuItem.Enabled = false;
			this.folderSoundTagsToolStripMenuItem.Name = "folderSoundTagsToolStripMenuItem";
			this.folderSoundTagsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.folderSoundTagsToolStripMenuItem.Text = "Sound tag";
			// 
			// folderSoundTagToolStripComboBox
			// 
			this.folderSoundTagToolStripComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.folderSoundTagToolStripComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.folderSoundTagToolStripComboBox.Name = "folderSoundTagToolStripComboBox";
			this.folderSoundTagToolStripComboBox.Size = new System.Drawing.Size(121, 23);
			this.folderSoundTagToolStripComboBox.SelectedIndexChanged += new System.EventHandler(this.FolderSoundTagToolStripComboBoxSelectedIndexChanged);
			// 
			// syncWithRalbetroToolStripMenuItem
			// 
			this.syncWithRalbetroToolStripMenuItem.Name = "syncWithRalbetroToolStripMenuItem";
			this.syncWithRalbetroToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.syncWithRalbetroToolStripMenuItem.Text = "Sync with Ralbetro";
			this.syncWithRalbetroToolStripMenuItem.Click += new System.EventHandler(this.syncWithRalbetroToolStripMenuItem_Click);
			// 
			// toolStripSeparator12
			// 
			this.toolStripSeparator12.Name = "toolStripSeparator12";
			this.toolStripSeparator12.Size = new System.Drawing.Size(258, 6);
			// 
			// convFolderPropertiesMenuItem
			// 
			this.convFolderPropertiesMenuItem.Name = "convFolderPropertiesMenuItem";
			this.convFolderPropertiesMenuItem.Size = new System.Drawing.Size(261, 22);
			this.convFolderPropertiesMenuItem.Text = "Properties...";
			this.convFolderPropertiesMenuItem.Click += new System.EventHandler(this.convFolderPropertiesMenuItem_Click);
			// 
			// solExpConversationContextMenu
			// 
			this.solExpConversationContextMenu.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.solExpConversationContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.openToolStripMenuItem,
			this.newListViewToolStripMenuItem,
			this.toolStripSeparator1,
			this.cloneConversationToolStripMenuItem,
			this.renameConversationToolStripMenuItem,
			this.deleteConversationToolStripMenuItem,
			this.syncToHeadRevisionToolStripMenuItem,
			this.revertToolStripMenuItem,
			this.addToPerforceToolStripMenuItem,
			this.toolStripSeparator3,
			this.conversationBatchToolStripMenuItem,
			this.conversationGenerateTextToSpeechToolStripMenuItem,
			this.toolStripSeparator13,
			this.convPropertiesMenuItem});
			this.solExpConversationContextMenu.Name = "solExpConversationFileContextMenu";
			this.solExpConversationContextMenu.Size = new System.Drawing.Size(262, 286);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.openToolStripMenuItem.Text = "New Script View";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.NewScriptViewContextualFileClick);
			// 
			// newListViewToolStripMenuItem
			// 
			this.newListViewToolStripMenuItem.Name = "newListViewToolStripMenuItem";
			this.newListViewToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.newListViewToolStripMenuItem.Text = "New List View";
			this.newListViewToolStripMenuItem.Click += new System.EventHandler(this.NewListViewContextualFileClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(258, 6);
			// 
			// cloneConversationToolStripMenuItem
			// 
			this.cloneConversationToolStripMenuItem.Name = "cloneConversationToolStripMenuItem";
			this.cloneConversationToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.cloneConversationToolStripMenuItem.Text = "Copy";
			this.cloneConversationToolStripMenuItem.Click += new System.EventHandler(this.CopyConversationContextualFileClick);
			// 
			// renameConversationToolStripMenuItem
			// 
			this.renameConversationToolStripMenuItem.Name = "renameConversationToolStripMenuItem";
			this.renameConversationToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.renameConversationToolStripMenuItem.Text = "Rename";
			this.renameConversationToolStripMenuItem.Click += new System.EventHandler(this.RenameFolderContextualClick);
			// 
			// deleteConversationToolStripMenuItem
			// 
			this.deleteConversationToolStripMenuItem.Name = "deleteConversationToolStripMenuItem";
			this.deleteConversationToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.deleteConversationToolStripMenuItem.Text = "Delete";
			this.deleteConversationToolStripMenuItem.Click += new System.EventHandler(this.DeleteConversationContextualFileClick);
			// 
			// syncToHeadRevisionToolStripMenuItem
			// 
			this.syncToHeadRevisionToolStripMenuItem.Name = "syncToHeadRevisionToolStripMenuItem";
			this.syncToHeadRevisionToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.syncToHeadRevisionToolStripMenuItem.Text = "Sync to head revision";
			this.syncToHeadRevisionToolStripMenuItem.Click += new System.EventHandler(this.syncToHeadRevisionToolStripMenuItem_Click);
			// 
			// revertToolStripMenuItem
			// 
			this.revertToolStripMenuItem.Name = "revertToolStripMenuItem";
			this.revertToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.revertToolStripMenuItem.Text = "Revert";
			this.revertToolStripMenuItem.Click += new System.EventHandler(this.revertToolStripMenuItem_Click);
			// 
			// addToPerforceToolStripMenuItem
			// 
			this.addToPerforceToolStripMenuItem.Name = "addToPerforceToolStripMenuItem";
			this.addToPerforceToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.addToPerforceToolStripMenuItem.Text = "Add to Perforce";
			this.addToPerforceToolStripMenuItem.Click += new System.EventHandler(this.addToPerforceToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(258, 6);
			// 
			// conversationBatchToolStripMenuItem
			// 
			this.conversationBatchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.conversationSoundTagToolStripMenuItem,
			this.conversationSoundTagToolStripComboBox});
			this.conversationBatchToolStripMenuItem.Name = "conversationBatchToolStripMenuItem";
			this.conversationBatchToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.conversationBatchToolStripMenuItem.Text = "Batch";
			// 
			// conversationSoundTagToolStripMenuItem
			// 
			this.conversationSoundTagToolStripMenuItem.Enabled = false;
			this.conversationSoundTagToolStripMenuItem.Name = "conversationSoundTagToolStripMenuItem";
			this.conversationSoundTagToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			this.conversationSoundTagToolStripMenuItem.Text = "Sound Tag";
			// 
			// conversationSoundTagToolStripComboBox
			// 
			this.conversationSoundTagToolStripComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.conversationSoundTagToolStripComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.conversationSoundTagToolStripComboBox.Name = "conversationSoundTagToolStripComboBox";
			this.conversationSoundTagToolStripComboBox.Size = new System.Drawing.Size(121, 23);
			this.conversationSoundTagToolStripComboBox.SelectedIndexChanged += new System.EventHandler(this.ConversationSoundTagToolStripComboBoxSelectedIndexChanged);
			// 
			// convPropertiesMenuItem
			// 
			this.convPropertiesMenuItem.Name = "convPropertiesMenuItem";
			this.convPropertiesMenuItem.Size = new System.Drawing.Size(261, 22);
			this.convPropertiesMenuItem.Text = "Properties...";
			this.convPropertiesMenuItem.Click += new System.EventHandler(this.convPropertiesMenuItem_Click);
			// 
			// solExplorerScriptContextMenu
			// 
			this.solExplorerScriptContextMenu.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.solExplorerScriptContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.scriptContextMenuRefreshPerforceStatus,
			this.refreshAllToolStripMenuItem});
			this.solExplorerScriptContextMenu.Name = "solExpFolderContextMenu";
			this.solExplorerScriptContextMenu.Size = new System.Drawing.Size(193, 48);
			// 
			// scriptContextMenuRefreshPerforceStatus
			// 
			this.scriptContextMenuRefreshPerforceStatus.Name = "scriptContextMenuRefreshPerforceStatus";
			this.scriptContextMenuRefreshPerforceStatus.Size = new System.Drawing.Size(192, 22);
			this.scriptContextMenuRefreshPerforceStatus.Text = "Refresh Perforce Status";
			this.scriptContextMenuRefreshPerforceStatus.Click += new System.EventHandler(this.FlushCacheAndRefreshPerforceEvent);
			// 
			// refreshAllToolStripMenuItem
			// 
			this.refreshAllToolStripMenuItem.Name = "refreshAllToolStripMenuItem";
			this.refreshAllToolStripMenuItem.Size = new System.Drawing.Size(192, 22);
			this.refreshAllToolStripMenuItem.Text = "Refresh All";
			this.refreshAllToolStripMenuItem.Click += new System.EventHandler(this.refreshAllToolStripMenuItem_Click);
			// 
			// languageDropDownList
			// 
			this.languageDropDownList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.languageDropDownList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.languageDropDownList.FormattingEnabled = true;
			this.languageDropDownList.Location = new System.Drawing.Point(95, 8);
			this.languageDropDownList.Name = "languageDropDownList";
			this.languageDropDownList.Size = new System.Drawing.Size(197, 23);
			this.languageDropDownList.TabIndex = 3;
			// 
			// showMissingLabel
			// 
			this.showMissingLabel.AutoSize = true;
			this.showMissingLabel.Location = new System.Drawing.Point(12, 11);
			this.showMissingLabel.Name = "showMissingLabel";
			this.showMissingLabel.Size = new System.Drawing.Size(77, 15);
			this.showMissingLabel.TabIndex = 4;
			this.showMissingLabel.Text = "Show Missing:";
			// 
			// folderGenerateTextToSpeechToolStripMenuItem
			// 
			this.folderGenerateTextToSpeechToolStripMenuItem.Name = "folderGenerateTextToSpeechToolStripMenuItem";
			this.folderGenerateTextToSpeechToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.folderGenerateTextToSpeechToolStripMenuItem.Text = "Generate Text To Speech Wav Files...";
			this.folderGenerateTextToSpeechToolStripMenuItem.Click += new System.EventHandler(this.folderGenerateTextToSpeechWavFilesToolStripMenuItem_Click);
			// 
			// conversationGenerateTextToSpeechToolStripMenuItem
			// 
			this.conversationGenerateTextToSpeechToolStripMenuItem.Name = "conversationGenerateTextToSpeechToolStripMenuItem";
			this.conversationGenerateTextToSpeechToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
			this.conversationGenerateTextToSpeechToolStripMenuItem.Text = "Generate Text To Speech Wav Files...";
			this.conversationGenerateTextToSpeechToolStripMenuItem.Click += new System.EventHandler(this.conversationGenerateTextToSpeechWavFilesToolStripMenuItem_Click);
			// 
			// toolStripSeparator13
			// 
			this.toolStripSeparator13.Name = "toolStripSeparator13";
			this.toolStripSeparator13.Size = new System.Drawing.Size(258, 6);
			// 
			// SolutionExplorer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 307);
			this.Controls.Add(this.showMissingLabel);
			this.Controls.Add(this.languageDropDownList);
			this.Controls.Add(this.treeView);
			this.DockAreas = ((RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas)(((((RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.Float | RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockLeft) 
			| RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockRight) 
			| RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockTop) 
			| RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockBottom)));
			this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.HideOnClose = true;
			this.Name = "SolutionExplorer";
			this.TabText = "SolutionExplorer";
			this.Text = "SolutionExplorer";
			this.solExpFolderContextMenu.ResumeLayout(false);
			this.solExpConversationContextMenu.ResumeLayout(false);
			this.solExplorerScriptContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

	}
}
