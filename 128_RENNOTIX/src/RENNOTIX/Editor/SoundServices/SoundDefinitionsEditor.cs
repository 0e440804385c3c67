/*
 * Edits one sound definitions resource, which maps each key of a master list to a bank resource
 * and may inherit entries from a parent definitions resource. The master list is loaded once into
 * a static list and reloaded by a resource change monitor. The parent list is filled by a
 * background search that hands its results back to the UI thread. Each key is a list row; rows
 * show the effective bank for that key, found by walking the parent chain from the top ancestor
 * down and letting each child's entry replace the inherited one. Editing handlers treat a disabled
 * check-out button as meaning the resource is checked out or still unsaved, so they act only then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Xml;
using System.Threading;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Moduleinfo;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.SoundModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;

using RENNOTIX.ToolsBase.Model.PluginServices;

using RENNOTIX.Editor.Services;

using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Editor.SoundServices
{
	public partial class SoundDefinitionsEditor : RENNOTIX.ToolsBase.Docking.DockWindow
	{
		protected override void Dispose(bool disposing)
		{
			// The change monitor is registered by the search in DoSearch; -1 means none is
			// registered, so it is removed once and never twice.
			if (this.changeMonitorID != -1)
			{
				Singleton<ResourceDatabase>.Instance.RemoveChangeMonitor(this.changeMonitorID);
				this.changeMonitorID = -1;
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Methods

		public SoundDefinitionsEditor()
		{
			// The controls must exist before the master and key lists below can be filled.
			InitializeComponent();

			if (masters.Count > 0)
			{
				ListUtil.AddRange(masterList.Items, masters);

				// Fills the key rows from the first master before any definitions are loaded.
				UpdateMasterList(masters[0]);

				if (masterList.Items.Count > 0)
				{
					// The selection handler this fires changes nothing yet, because the check-out
					// button still has its default enabled state and the handler only acts when it
					// is disabled.
					masterList.SelectedIndex = 0;
				}
			}

			currentMaster = masterList.SelectedItem as SoundDefinitionsMaster;
			isChanged = false;
			// Italic copy of the list font, used for values inherited from a parent.
			inheritedFont = new Font(this.wwisebankList.Font, FontStyle.Italic);
			// Starts a new, unsaved set of definitions; this also disables the check-out button,
			// which enables editing.
			CreateNewSoundDefinitions();
		}

		private void DoSearch()
		{
			// The bank list is hidden while the search runs, so it cannot be edited until the
			// parent list is ready.
			this.pleaseWaitLabel.Visible = true;
			this.wwisebankList.Visible = false;
			ThreadPoolHelper.QueueUserWorkItem
			(
				new WaitCallback
				(
					(_) =>
					{

						// This is the call that takes some time
						List<ResourceID> soundsDefs = DisposableSingleton<MetaDB.MetaData2>.Instance.GetResourcesOfType("sdefs").ToList();

						// Do the rest on the main UI thread
						Invoke
						(
							new System.Action
							(
								() =>
								{

									// Runs on the UI thread through Invoke, because the parent
									// list and the controls below must not be touched from the
									// worker thread.
									foreach (ResourceID soundDef in soundsDefs)
									{
										this.parents.AddSoundDefinition(soundDef, masters);
									}

									this.pleaseWaitLabel.Visible = false;
									this.wwisebankList.Visible = true;

									if ((this.masterList.Items.Count > 0) && (this.masterList.SelectedIndex < 0))
									{
										this.masterList.SelectedIndex = 0;
									}

									RebindParentList();

									// Registered only on the first search, so repeated searches do
									// not add more monitors.
									if (this.changeMonitorID == -1)
									{
										this.changeMonitorID = RENNOTIX.Tools.G2Utility.Singleton<RENNOTIX.Tools.Resource.ResourceDatabase>.Instance.AddChangeMonitor(new RENNOTIX.Tools.Resource.ResourceChangedHandler(this.OnResourcesChanged));
									}

									// Filling the lists can fire selection handlers that set
									// isChanged, so it is reset afterwards.
									isChanged = false;

								}
							)
								
						);

					}
				),
				null
			);
		}

		public override void OnToolWindowClientAreaVisibleChanged(bool newValue)
		{
			// The search runs each time the window becomes visible while fewer than two parent
			// entries are known, so it repeats until the list holds at least two.
			if (newValue && (this.parents.Count < 2))
			{
				DoSearch();
			}
			base.OnToolWindowClientAreaVisibleChanged(newValue);
		}

		private void RebindParentList()
		{
			// Marshals to the UI thread when called from another thread, then returns so the list
			// is not touched off-thread.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(RebindParentList));
				return;
			}

			parentList.Items.Clear();
			// Entries are filtered by the current resource and the selected master.
			parentList.Items.AddRange(parents.GetFilteredEntries(currentID, (masterList.SelectedItem as SoundDefinitionsMaster)).ToArray());
			parentList.DisplayMember = "DisplayName";
			if (!ResourceID.IsNullOrEmpty(currentDefs.ParentID))
			{
				for (int i = 0; i < parentList.Items.Count; i++)
				{
					SoundDefinitionsList.Entry entry = parentList.Items[i] as SoundDefinitionsList.Entry;
					if ((entry != null) && (entry.ResourceID == currentDefs.ParentID))
					{
						parentList.SelectedIndex = i;
						return;
					}
				}
			}
			else
			{
				// Index 0 is treated as "no parent": saving and creating store a null parent when
				// index 0 is selected.
				parentList.SelectedIndex = 0;
			}
		}

		protected override void SetVisibleCore(bool value)
		{
			// Hiding is refused when the user cancels the unsaved-changes prompt.
			if (!value && !CanClose())
			{
				return;
			}

			base.SetVisibleCore(value);
		}

		private void OnResourcesChanged(ResourceChange change, ResourceID id)
		{
			// A change to the master module reloads the shared static master list and reselects
			// the current master by name, because the old master objects are replaced.
			if (id == masterModuleID)
			{
				string currentMasterName = (this.currentMaster != null) ? this.currentMaster.Name : String.Empty;

				masters.Clear();
				masters.AddRange(SoundDefinitionsMaster.LoadMasters(masterModuleID));

				if (!String.IsNullOrEmpty(currentMasterName))
				{
					UpdateMasterList(masters.Find((SoundDefinitionsMaster m) => m.Name == currentMasterName));
				}

				if (!ResourceID.IsNullOrEmpty(this.currentID))
				{
					// Re-aligns the current entries with the new master keys, then reapplies the
					// banks to the rows.
					SoundDefinitions.ReconcileEntriesWithMasterKeys(this.currentDefs, masters);
					this.wwisebankList.BeginUpdate();
					GetRalbetroBanksFromDefinitions(this.currentDefs, false);
					this.wwisebankList.EndUpdate();
				}
			}
			else if (id.Extension == "sdefs")
			{
				switch (change)
				{
					case ResourceChange.Added:
						// Changes to the resource being edited are ignored, so it never appears as
						// its own parent.
						if (id != this.currentID)
						{
							this.parents.AddSoundDefinition(id, masters);
						}
						break;
					case ResourceChange.Removed:
						if (id != this.currentID)
						{
							this.parents.RemoveSoundDefinition(id);
							this.RebindParentList();
							this.wwisebankList.Update();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Returns true when id is parentID or any ancestor of it, found by loading each
		/// definitions file and following ParentID until it is empty.
		/// </summary>
		private bool IsParentID(ResourceID parentID, ResourceID id)
		{
			if (ResourceID.IsNullOrEmpty(parentID))
			{
				return false;
			}

			if (parentID == id)
			{
				return true;
			}

			SoundDefinitions parentDef = LoadDefinitions(parentID);
			return IsParentID(parentDef.ParentID, id);
		}

		private void ClearRalbetroBankEntriesFromList()
		{
			foreach (ListViewItem item in wwisebankList.Items)
			{
				// Drops the bank column (index 1) from every row that has it, leaving only the key
				// column.
				if (item.SubItems.Count > ralbetroBankColumnIndex)
				{
					item.SubItems.RemoveAt(1);
				}
			}
		}

		private void GetRalbetroBanksFromDefinitions(SoundDefinitions defs, bool isParent)
		{
			// Parents are applied first, by recursion, so the child's own entries, applied after,
			// overwrite inherited values. With a chain grandparent to parent to child, grandparent
			// values are written first and child values last.
			if (!ResourceID.IsNullOrEmpty(defs.ParentID))
			{
				SoundDefinitions parentDefs = LoadDefinitions(defs.ParentID);
				if (parentDefs != null)
				{
					GetRalbetroBanksFromDefinitions(parentDefs, true);
				}
			}

			if (defs.Entries == null)
			{
				return;
			}

			foreach (SoundDefinitionEntry entry in defs.Entries)
			{
				if (!ResourceID.IsNullOrEmpty(entry.RalbetroBankID))
				{
					// Rows are keyed by master item name in UpdateMasterList, so the key finds its
					// row; a key with no matching row or with duplicates is skipped.
					ListViewItem[] foundItems = wwisebankList.Items.Find(entry.Key, false);
					if (foundItems != null && foundItems.Length == 1)
					{
						ListViewItem listItem = foundItems[0];
						string ralbetroBankStr = ResourceID.IsNullOrEmpty(entry.RalbetroBankID) ? String.Empty : entry.RalbetroBankID.ToString();
						// A row with only the key has one sub item, and 1 < 1 + 1, so the bank is
						// added as a new sub item; otherwise the existing sub item at index 1 is
						// overwritten.
						if (listItem.SubItems.Count < ralbetroBankColumnIndex + 1)
						{
							listItem.SubItems.Add(ralbetroBankStr);
						}
						else
						{
							listItem.SubItems[ralbetroBankColumnIndex].Text = ralbetroBankStr;
						}

						if (isParent)
						{
							// Inherited values are shown italic and grey; a later child entry sets
							// UseItemStyleForSubItems back to true, so its value shows in the
							// row's normal style.
							listItem.UseItemStyleForSubItems = false;
							for (int i = 1; i < maxNumColumns; i++)
							{
								listItem.SubItems[i].Font = inheritedFont;
								listItem.SubItems[ralbetroBankColumnIndex].ForeColor = System.Drawing.Color.Gray;
							}
						}
						else
						{
							listItem.UseItemStyleForSubItems = true;
						}

						// A bank that names a file missing from the resource database is shown in
						// red, whether inherited or not.
						if (!ResourceID.IsNullOrEmpty(entry.RalbetroBankID) && !Singleton<ResourceDatabase>.Instance.IsExistingFile(entry.RalbetroBankID))
						{
							listItem.UseItemStyleForSubItems = false;
							listItem.SubItems[ralbetroBankColumnIndex].ForeColor = System.Drawing.Color.Red;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the effective bank for one key by the same top-down walk as
		/// GetRalbetroBanksFromDefinitions: each level with a non-empty bank for the key replaces
		/// the value found so far, and ralbetroBankID stays unchanged if no level sets one.
		/// </summary>
		private void GetRalbetroBankAtEntry(SoundDefinitions defs, string keyEntry, ref ResourceID ralbetroBankID)
		{
			if (!ResourceID.IsNullOrEmpty(defs.ParentID))
			{
				SoundDefinitions parentDefs = LoadDefinitions(defs.ParentID);
				if (parentDefs != null)
				{
					GetRalbetroBankAtEntry(parentDefs, keyEntry, ref ralbetroBankID);
				}
			}

			if (defs.Entries == null)
			{
				return;
			}

			SoundDefinitionEntry entry = defs.Entries.Find((SoundDefinitionEntry e) => e.Key == keyEntry);
			if (!RENNOTIX.Tools.G2Utility.ResourceIDExtension.IsNullOrEmpty(entry.RalbetroBankID))
			{
				ralbetroBankID = entry.RalbetroBankID;
			}
		}

		public static SoundDefinitions LoadDefinitions(ResourceID definitionsID)
		{
			try
			{
				// Load errors are reported to the user without blocking, and null is returned
				// instead of an exception; callers check for null.
				return SoundDefinitions.LoadDefinitions(definitionsID, masters);
			}
			catch (Exception e)
			{
				DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(Severity.Error, "Sound Definitions load error", String.Format("An error occurred trying to load '{0}'\n{1}", definitionsID, e.Message));
				return null;
			}
		}

		private static string ConvertMasterResourceToName(ResourceID resourceID)
		{
			// Matches by case-insensitive substring: the first master whose lowercase name occurs
			// anywhere in the lowercase ID string wins, and an empty string is returned when none
			// matches.
			string id = resourceID.ToString().ToLower();
			SoundDefinitionsMaster master = masters.Find( (m) => id.Contains(m.Name.ToLower()) );

			if (master == null)
			{
				return String.Empty;
			}

			return master.Name;
		}

		private void LoadFromResource(ResourceID id)
		{
			// On a failed load the previous definitions, ID and display stay as they were.
			SoundDefinitions defs = LoadDefinitions(id);
			if (defs == null)
			{
				return;
			}

			currentDefs = defs;
			currentID = id;

			if (masterList.Items.Count > 0)
			{
				// The master is found by the name stored in the file; if no master matches, it is
				// null.
				currentMaster = masters.Find((m) => m.Name == currentDefs.MasterName);
				masterList.SelectedItem = currentMaster;
			}

			RebindParentList();
			if (ResourceID.IsNullOrEmpty(currentDefs.ParentID))
			{
				parentList.SelectedIndex = 0;
			}
			else
			{
				parentList.SelectedItem = parents.FindbyID(currentDefs.ParentID);
			}

			// Rebuilds the key rows for this master before the banks are written into them.
			UpdateMasterList(masters.Find(m => m.Name == currentDefs.MasterName));

			wwisebankList.BeginUpdate();

			GetRalbetroBanksFromDefinitions(currentDefs, false);

			wwisebankList.EndUpdate();

			UpdateNameLabel();
			
			ResourceInfo info = Singleton<ResourceDatabase>.Instance.GetResourceInfo(currentID);

			var sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
			// The check-out button is enabled only while the resource is not checked out; a
			// disabled button is what allows editing.
			this.checkOutButton.Enabled = !sourceControlService.IsCheckedOut(currentID);
			this.saveButton.Enabled = false;
			this.saveAsButton.Enabled = false;
			isChanged = false;
		}

		public bool CanClose()
		{
			// With no unsaved changes, closing needs no prompt.
			if (!isChanged)
			{
				return true;
			}

			var dialog = new DialogQuestion
			(
				"Save sound definitions", 
				"You have made unsaved modifications to this resource. Do you want to save your changes?", 
				new string[] { DialogQuestion.Yes, DialogQuestion.No, DialogQuestion.Cancel },
				DialogQuestion.Yes
			);
			int result = Dialog.Ask(dialog);

			// Result 1 closes without saving, result 2 cancels the close, and any other result
			// saves and closes only if the save succeeds.
			if (result == 1)
			{
				return true;
			}
			else if (result == 2)
			{
				return false;
			}
			if (SaveToResource(false))
			{
				return true;
			}

			return false;
		}

		private bool SaveToResource(bool saveAs)
		{
			bool isNew = false;

			// A resource with no ID yet, or a Save As, needs a file name from the dialog, which is
			// turned into a resource ID.
			if (ResourceID.IsNullOrEmpty(currentID) || saveAs)
			{
				var saveResult = this.saveAsDialog.ShowDialog(this);
				if (saveResult != DialogResult.OK)
				{
					return false;
				}
				currentID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(saveAsDialog.FileName);
				if (currentID.IsEmpty)
				{
					DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(Severity.Error, "Can't save resource", "No file name given.");
					return false;
				}
				isNew = true;
			}

			var sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
			// A resource under source control must be checked out before writing; a failed or
			// cancelled check-out stops the save.
			if (sourceControlService.IsUnderSourceControl(currentID))
			{
				if (!sourceControlService.IsCheckedOut(currentID))
				{
					var coState = sourceControlService.TryEnsureResourceCheckedOut(currentID, "Check sound out?", false);
					if (coState == CheckoutState.Failed)
					{
						DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(Severity.Error, "Resource not checked out", String.Format("Could not check resource {0} out. Check out failed.", currentID));
						return false;
					}
					else if (coState == CheckoutState.Cancelled)
					{
						return false;
					}
					else
					{
						DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(Severity.Error, "Resource checked out", currentID.ToString());
					}
				}
			}
			else if (isNew)
			{
				bool userAddedResourceToSourceControl;
			    sourceControlService.TryEnsureResourceUnderSourceControl(currentID, "Add new sound definitions to source control?", out userAddedResourceToSourceControl);

			    if (userAddedResourceToSourceControl)
				{
                       DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(Severity.Error, "Resource added to source control", currentID.ToString());
				}
			}

			// The master and parent chosen in the UI are copied into the definitions just before
			// writing, so they are never stale in the file.
			currentDefs.MasterName = currentMaster.Name;
			currentDefs.ParentID = (parentList.SelectedIndex > 0) ? (parentList.SelectedItem as SoundDefinitionsList.Entry).ResourceID : null;

			// Written as ASCII XML, indented with four spaces, with a root element named "root".
			using (XmlTextWriter writer = new XmlTextWriter(Singleton<ResourceDatabase>.Instance.CreateResource(currentID), System.Text.Encoding.ASCII))
			{
				writer.Formatting = System.Xml.Formatting.Indented;
				writer.Indentation = 4;
				writer.IndentChar = ' ';
				RENNOTIX.Tools.Exchange.G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(SoundDefinitions), currentDefs, "root", writer);
			}

			// A successful save clears the changed flag and removes the " *" from the name label.
			isChanged = false;

			UpdateNameLabel();
			saveButton.Enabled = false;
			saveAsButton.Enabled = false;

			return true;
		}

		private void UpdateNameLabel()
		{
			if (ResourceID.IsNullOrEmpty(currentID))
			{
				nameLabel.Text = "<new>";
				nameLabel.ToolTipText = "Unsaved Sound Definitions";
			}
			else
			{
				// " *" marks unsaved changes.
				nameLabel.Text = currentID.DisplayName + (isChanged ? " *" : String.Empty);
				nameLabel.ToolTipText = currentID.ToString();
			}
		}

		internal void SetEditResource(ResourceID id)
		{
			// Switching resources asks about unsaved changes first; a cancel leaves the current
			// resource loaded.
			if (CanClose())
			{
				LoadFromResource(id);
			}
		}

		private void UpdateMasterList(SoundDefinitionsMaster master)
		{
			this.wwisebankList.BeginUpdate();

			// One row per master item, using the item name as both text and key so that lookups by
			// key work.
			this.wwisebankList.Items.Clear();
			if (master != null)
			{
				foreach (EnumInfo.Item item in master.Items)
				{
					this.wwisebankList.Items.Add(item.name, item.name, null);
				}
			}

			this.wwisebankList.EndUpdate();

			// A width of -1 sizes the key column to its widest item.
			this.colKey.Width = -1;
		}

		// Event Handlers

		private void parentList_SelectedIndexChanged(object sender, EventArgs e)
		{
			ResourceID newParent = (parentList.SelectedItem as SoundDefinitionsList.Entry).ResourceID;
			// Selecting the same parent, or the resource itself, changes nothing.
			if ((currentDefs.ParentID != newParent) && (currentID != newParent))
			{
				currentDefs.ParentID = newParent;

				wwisebankList.BeginUpdate();

				// Old bank values are cleared first, because rows with no value in the new parent
				// chain would otherwise keep stale text.
				ClearRalbetroBankEntriesFromList();
				GetRalbetroBanksFromDefinitions(currentDefs, false);

				wwisebankList.EndUpdate();

				isChanged = true;
				this.saveButton.Enabled = true;
				this.saveAsButton.Enabled = true;
			}

			G2Debug.Ensure(currentID != newParent);
		}

		private void ralbetroBankList_DragEnter(object sender, DragEventArgs e)
		{
			// Drops are accepted only while there are unsaved changes or the resource is editable;
			// only a single dragged event resource gives the Copy effect.
			if (isChanged || !this.checkOutButton.Enabled)
			{
				RENNOTIX.Editor.Controls.DragAndDropTools.TryGetResourceIDsFromDragOperation(e, draggingResources, "wwiseevent");
				e.Effect = draggingResources.Count == 1 ? DragDropEffects.Copy : DragDropEffects.None;
			}
		}

		private void ralbetroBankList_DragDrop(object sender, DragEventArgs e)
		{
			// Drop coordinates are in screen space and must be converted to list client space to
			// find the row.
			Point positionInCorrectCoorinateSpace = wwisebankList.PointToClient(new Point(e.X, e.Y));
			ListViewItem dropDestination = wwisebankList.GetItemAt(positionInCorrectCoorinateSpace.X, positionInCorrectCoorinateSpace.Y);

			if (dropDestination != null)
			{
				if (draggingResources[0].Extension == "wwiseevent")
				{
					if (dropDestination.SubItems.Count < (ralbetroBankColumnIndex + 1))
					{
						dropDestination.SubItems.Add(draggingResources[0].ToString());
					}
					else
					{
						dropDestination.SubItems[ralbetroBankColumnIndex].Text = draggingResources[0].ToString();
					}
					// Relies on the row index being the same as the index in the entries list.
					currentDefs.Entries[dropDestination.Index].SetRalbetroBankID(draggingResources[0]);
				}

				// The dropped value belongs to this resource, so the inherited style is dropped.
				dropDestination.UseItemStyleForSubItems = true;
				isChanged = true;
				this.saveButton.Enabled = true;
				this.saveAsButton.Enabled = true;
			}
		}

		private void masterList_SelectedIndexChanged(object sender, EventArgs e)
		{
			SoundDefinitionsMaster newMaster = masterList.SelectedItem as SoundDefinitionsMaster;
			// The master can only be changed while the resource is editable.
			if ((currentMaster != newMaster) && (!checkOutButton.Enabled))
			{
				UpdateMasterList(newMaster);
				currentMaster = newMaster;
				if (newMaster != null)
				{
					currentDefs.MasterName = newMaster.Name;
					// Aligns the entries with the keys of the new master.
					SoundDefinitions.ReconcileEntriesWithMasterKeys(currentDefs, masters);
				}

				RebindParentList();

				isChanged = true;
				this.saveButton.Enabled = true;
				this.saveAsButton.Enabled = true;
			}
		}

		private void CreateNewSoundDefinitions()
		{
			SoundDefinitions definitions = new SoundDefinitions()
			{
				MasterName = currentMaster.Name,
				Entries = new List<SoundDefinitionEntry>()
			};

			if (parentList.SelectedIndex > 0)
			{
				definitions.ParentID = (parentList.SelectedItem as SoundDefinitionsList.Entry).ResourceID;
			}

			SoundDefinitions.ReconcileEntriesWithMasterKeys(definitions, masters);

			foreach (ListViewItem item in wwisebankList.Items)
			{
				// Clears every value column but keeps the key column, index 0.
				for (int i = 1; i < maxNumColumns; i++)				// First column is the Entry name RalbetroBank is second column
				{
					if (item.SubItems.Count > i)
					{
						item.SubItems[i].Text = string.Empty;
					}
				}
			}

			currentID = ResourceID.Empty;
			currentDefs = definitions;
			UpdateNameLabel();
			isChanged = false;

			// A new set can be saved at once, and with the check-out button disabled it is
			// editable.
			this.saveButton.Enabled = true;
			this.saveAsButton.Enabled = true;
			this.checkOutButton.Enabled = false;
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			SaveToResource(false);
		}

		private void saveAsButton_Click(object sender, EventArgs e)
		{
			SaveToResource(true);
		}

		private void newButton_Click(object sender, EventArgs e)
		{
			if (CanClose())
			{
				CreateNewSoundDefinitions();
			}
		}

		private void ralbetroBankList_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
			{
				// Clearing is allowed only while the resource is editable.
				if (this.checkOutButton.Enabled)
				{
					return;
				}

				wwisebankList.BeginUpdate();

				if (wwisebankList.SelectedIndices.Count > 0)
				{
					int index = -1;

					foreach (ListViewItem item in wwisebankList.SelectedItems)
					{
						if (item.SubItems.Count > 1)
						{
							string keyStr = item.Text;
							index = currentDefs.Entries.FindIndex(entry => entry.Key == keyStr);
							if (index != -1)
							{
								for (int i = 1; i < maxNumColumns; i++)								// First column is the Entry name RalbetroBank is second column
								{
									item.SubItems[i].Text = string.Empty;
								}

								// The entry is replaced by one with the same key and an empty
								// bank, so the key stays but no longer overrides its parents.
								currentDefs.Entries[index] = new SoundDefinitionEntry()
								{
									Key = keyStr,
									RalbetroBankID = ResourceID.Empty
								};

							}
						}
					}

					isChanged = true;
					this.saveButton.Enabled = true;
					this.saveAsButton.Enabled = true;
				}
				// Reapplies the parent chain, so cleared keys show their inherited values again in
				// grey.
				GetRalbetroBanksFromDefinitions(currentDefs, false);

				wwisebankList.EndUpdate();

				e.Handled = true;
			}
		}

		private void checkOutButton_Click(object sender, EventArgs e)
		{
			var sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
			var coState = sourceControlService.TryEnsureResourceCheckedOut(currentID, "Check sound definition out?", true);
			if (coState == CheckoutState.CheckedOut)
			{
				this.UpdateNameLabel();
			}
			// The button stays enabled only if the resource is still not checked out.
			this.checkOutButton.Enabled = !sourceControlService.IsCheckedOut(currentID);
		}

		private void ralbetroBankList_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// Right-click does nothing unless the resource is editable.
				if (this.checkOutButton.Enabled)
				{
					return;
				}

				ListViewItem clickedItem = wwisebankList.GetItemAt(e.X, e.Y);
				if ((clickedItem == null) || (clickedItem.SubItems.Count < maxNumColumns))
				{
					return;
				}

				int clickedColumn = clickedItem.SubItems.IndexOf(clickedItem.GetSubItemAt(e.X, e.Y));
			}
		}

		/// <summary>
		/// Index of the bank column in each row; index 0 is the key.
		/// </summary>
		private static readonly int ralbetroBankColumnIndex		= 1;


		/// <summary>
		/// Key column plus bank column.
		/// </summary>
		private static readonly int maxNumColumns				= 2;


		private void ralbetroBankList_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			ListViewItem clickedItem = wwisebankList.GetItemAt(e.X, e.Y);
			if ((clickedItem == null) || (clickedItem.SubItems.Count < maxNumColumns))
			{
				return;
			}

			ResourceID subItemID = new ResourceID();
			// Uses the effective bank, including one inherited from a parent, rather than the row
			// text.
			GetRalbetroBankAtEntry(currentDefs, currentDefs.Entries[clickedItem.Index].Key, ref subItemID);
			if (ResourceID.IsNullOrEmpty(subItemID))
			{
				return;
			}
			// Nothing is sent when no bank is set anywhere in the chain for this key.
			ServiceManager.Instance.GetServiceInstance<ISoundService>().OnNewRalbetroBankSelected(subItemID, false);
		}
	}
}
