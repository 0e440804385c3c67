using System;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	/// <summary>
	/// Tracks one open resource per editor: its id, the unsaved-changes flag and the window title
	/// derived from both.
	/// </summary>
	public class StandardAssemblyResourceEditor : IAssemblyResourceEditor
	{
		private bool isChanged;
		/// <summary>
		/// -1 means no change monitor is registered.
		/// </summary>
		private int changeMonitorID = -1;
		private ResourceID currentID;
		private readonly IAssemblyResourceSpecification specification;

		public StandardAssemblyResourceEditor(IAssemblyResourceSpecification specification)
		{
			G2Debug.Require(specification != null);

			this.specification = specification;
		}

		private void OnResourceChanged(ResourceChange change, ResourceID id)
		{
			if (id != currentID)
			{
				return;
			}
		}

		public static string GetDisplayNameForResource(ResourceID id)
		{
			// Assumes the id starts with "assembly:/"; a shorter id makes Substring throw.
			return id.ToString().Substring("assembly:/".Length);
		}

		/// <summary>
		/// Creates a new asset.
		/// Offer the user to save current asset if modified
		/// Returns true if successful, otherwise false
		/// </summary>
		public bool CreateNew()
		{
			// Offer to save changes if any
			if (IsChanged)
			{
				DialogResult result = MessageBox.Show(
					string.Format("{0}\nhas unsaved changes. Do you wish to save?", currentID),
					"Save changes?", 
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				if (result == DialogResult.Cancel)
				{
					return false;
				}

				if (result == DialogResult.Yes)
				{
					if (!Save())
					{
						return false;
					}
				}
				else
				{
					// Declining to save discards the changes so the new resource starts clean.
					Close(true);
				}
			}

			// Cleared before the title update so the title reads "new".
			currentID = null;
			specification.UpdateWindowTitle(GetFormattedWindowTitle(), false);
			specification.CreateNewResource();
			specification.UpdateSourceControlStatus(false, false);

			return true;
		}

		/// <summary>
		/// Opens an resource for editing
		/// Offer the user to save current resource if modified
		/// Returns true if successful, otherwise false
		/// </summary>
		public bool Open()
		{
			// Close prompts about unsaved changes and then clears currentID, so the dialog below
			// starts from an empty id.
			bool success = Close(false);

			if (success)
			{
				string previousPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(currentID);
				OpenFileDialog dialog = new OpenFileDialog()
				{
					Title = "Select resource to open",
					Filter = string.Format("{0} files|*.{0}", specification.ResourceExtension),
					Multiselect = false,
					InitialDirectory = Path.GetDirectoryName(previousPath),
					FileName = Path.GetFileName(previousPath)
				};

				// Cancelling the dialog still returns true, leaving no resource open.
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					ResourceID id = ResourceDatabase.Instance.ConvertFilePathToResourceID(dialog.FileName);

					// Files outside the root folder are refused because their ids could not be
					// loaded as this resource type.
					if (!id.IsUnderFolder(specification.ResourceRootFolder))
					{
						MessageBox.Show(string.Format("{0}\nis not in folder {1}", id, specification.ResourceRootFolder), "Open failed");
						return false;
					}

					specification.LoadResource(id);
					currentID = id;
				}
			}

			specification.UpdateWindowTitle(GetFormattedWindowTitle(), IsChanged);

			return success;
		}

		/// <summary>
		/// Saves the current resource. If no resource is open, perform a "Save As..."
		/// Returns true if successful, otherwise false
		/// </summary>
		public bool Save()
		{
			if (currentID == null || currentID.IsEmpty)
			{
				return SaveAs();
			}

			// A read-only file is either checked out or handed over to Save As; it is never
			// written here directly.
			if (ResourceDatabase.Instance.IsReadOnly(currentID))
			{
				if (ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, currentID))
				{
					// A successful check-out makes the file writable, and it is then saved below.
					if (!ResourceSourceControl.CheckOut(SourceControl.Instance, currentID, GetLatestAction.AllowNotLatest))
					{
						SaveAsQuestionDialog dialog = new SaveAsQuestionDialog("Checkout failed", "This checkout operation for this resource failed.", currentID);

						if (dialog.ShowDialog() == DialogResult.Cancel)
						{
							return false;
						}

						return SaveAs();
					}
				}
				else
				{
					SaveAsQuestionDialog dialog = new SaveAsQuestionDialog("File is readonly", "This resource is marked as read-only on disk.", currentID);

					if (dialog.ShowDialog() == DialogResult.Cancel)
					{
						return false;
					}

					return SaveAs();
				}
			}

			{
				// Read before saving, because the save itself creates the file.
				bool existedBeforeSave = ResourceDatabase.Instance.IsExistingFile(currentID);

				specification.SaveResource(currentID, false);
				isChanged = false;

				if (!existedBeforeSave)
				{
					// Only newly created files prompt for adding to source control.
					AskIfResourceShouldBeAddedToSourceControl(currentID);
				}

				specification.UpdateWindowTitle(GetFormattedWindowTitle(), IsChanged);
			}

			return true;
		}

		/// <summary>
		/// Saves the current resource. Always ask for a new location.
		/// Returns true if successful, otherwise false
		/// </summary>
		public bool SaveAs()
		{
			SaveFileDialog dialog = new SaveFileDialog()
			{
				Title = "Save resource as",
				Filter = string.Format("{0} files|*.{1}", specification.ResourceName, specification.ResourceExtension),
				InitialDirectory = currentID != null ? Path.GetDirectoryName(ResourceDatabase.Instance.ConvertResourceIDToFilePath(currentID)) : null,
				FileName = currentID != null ? Path.GetFileName(ResourceDatabase.Instance.ConvertResourceIDToFilePath(currentID)) : null
			};

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				ResourceID id = ResourceDatabase.Instance.ConvertFilePathToResourceID(dialog.FileName);

				if (!id.IsUnderFolder(specification.ResourceRootFolder))
				{
					// Rejected before anything is written, so the current resource and its id are
					// unchanged.
					MessageBox.Show(string.Format("{0}\nis not in folder {1}", id, specification.ResourceRootFolder), "Open failed");
					return false;
				}

				bool existedBefore = File.Exists(dialog.FileName);

				// An existing read-only target is made writable, by check-out or by clearing the
				// attribute, before it is overwritten.
				if (existedBefore && ResourceDatabase.Instance.IsReadOnly(id))
				{
					if (ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, id))
					{
						if (!ResourceSourceControl.CheckOut(SourceControl.Instance, id, GetLatestAction.AllowNotLatest))
						{
							MessageBox.Show(string.Format("Could not check\n{0}\nout from source control.", id), "Check out failed");
							return false;
						}
					}
					else
					{
						try
						{
							File.SetAttributes(dialog.FileName, File.GetAttributes(dialog.FileName) & ~FileAttributes.ReadOnly);
						}
						catch (UnauthorizedAccessException e)
						{
							MessageBox.Show(e.Message, "Could not overwrite file");
							return false;
						}
					}
				}

				specification.SaveResource(id, true);
				currentID = id;
				isChanged = false;

				if (!existedBefore)
				{
					AskIfResourceShouldBeAddedToSourceControl(currentID);
				}

				specification.UpdateWindowTitle(GetFormattedWindowTitle(), IsChanged);
				specification.UpdateSourceControlStatus(
					ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, currentID),
					ResourceDatabase.Instance.IsReadOnly(currentID));
				return true;
			}

			// Cancelling the dialog returns false, so callers can tell it from a save.
			return false;
		}

		/// <summary>
		/// Query the user if the application can close. If changes are pending,
		/// offer the option to save.
		/// Returns true if application can close, otherwise false
		/// </summary>
		public bool CanClose()
		{
			if (IsChanged)
			{
				DialogResult result = MessageBox.Show(
					string.Format("{0}\nhas unsaved changes. Do you wish to save?", currentID),
					"Save changes?",
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				// A failed save keeps the application open so the changes are not lost.
				if (result == DialogResult.Yes)
				{
					if (Save())
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else if (result == DialogResult.Cancel)
				{
					// Answering No falls through and allows closing without saving.
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Close the current asset. Offer the user to save if modified
		/// Returns true if successful, otherwise false
		/// </summary>
		public bool Close(bool abandon)
		{
			// Offer to save changes if any
			if (!abandon && IsChanged)
			{
				DialogResult result = MessageBox.Show(
					string.Format("{0}\nhas unsaved changes. Do you wish to save?", currentID),
					"Save changes?",
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				if (result == DialogResult.Cancel)
				{
					return false;
				}

				if (result == DialogResult.Yes)
				{
					// Return false if save failed
					if (!Save())
					{
						return false;
					}
				}
			}

			// Reached after Yes, No or abandon; the resource data is cleared in every case.
			isChanged = false;
			currentID = null;
			specification.ClearResourceData();

			return true;
		}

		/// <summary>
		/// Check out the source controlled version to local disk
		/// </summary>
		public bool Checkout()
		{
			// The check-out result is ignored; success is decided by the lock status read
			// afterwards.
			ResourceSourceControl.CheckOut(SourceControl.Instance, currentID, GetLatestAction.AllowNotLatest);

			ResourceSourceControlStatus status = ResourceSourceControl.GetStatus(SourceControl.Instance, currentID);
			// A lock held by another user blocks editing, while our own lock counts as success.
			if (status.locked && !status.ourLock)
			{
				MessageBox.Show(string.Format("Can't check out. '{0}' is locked by another user. ", currentID));
				return false;
			}

			specification.UpdateSourceControlStatus(
				ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, currentID),
				ResourceDatabase.Instance.IsReadOnly(currentID));

			return true;
		}

		/// <summary>
		/// Set the dirty state without an explicit save operation. Useful for when
		/// the resource is undirty'd by a Revert operation.
		/// </summary>
		public void SetCurrentID(ResourceID id, bool isModified)
		{
			currentID = id;
			isChanged = isModified;
			specification.UpdateWindowTitle(GetFormattedWindowTitle(), IsChanged);

			// An empty id has no source-control state, so both flags are reported as false.
			if (!ResourceID.IsNullOrEmpty(id))
			{
				specification.UpdateSourceControlStatus(
					ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, id),
					ResourceDatabase.Instance.IsReadOnly(id));
			}
			else
			{
				specification.UpdateSourceControlStatus(false, false);
			}
		}

		/// <summary>
		/// Register for changes to the resource tracked by this instance
		/// </summary>
		public void StartMonitoringChanges()
		{
			if (changeMonitorID == -1)
			{
				// Registers at most once; a repeated call keeps the existing monitor.
				changeMonitorID = ResourceDatabase.Instance.AddChangeMonitor(OnResourceChanged);
			}
		}

		/// <summary>
		/// Unregister for changes to the resource tracked by this instance
		/// </summary>
		public void StopMonitoringChanges()
		{
			if (changeMonitorID != -1)
			{
				ResourceDatabase.Instance.RemoveChangeMonitor(changeMonitorID);
				changeMonitorID = -1;
			}
		}

		public ResourceID CurrentResource
		{
			get { return currentID; }
		}

		public bool IsChanged
		{
			get { return isChanged; }
		}

		public void MarkAsModified()
		{
			// The title is refreshed only on the first change, not on every edit.
			if (!isChanged)
			{
				isChanged = true;
				specification.UpdateWindowTitle(GetFormattedWindowTitle(), true);
			}
		}

		private string GetFormattedWindowTitle()
		{
			string windowTitle = string.Empty;

			// Example: an unsaved new resource with changes shows "new *".
			if (currentID == null || currentID.IsEmpty)
			{
				windowTitle += "new";
			}
			else
			{
				windowTitle = currentID.CharacteristicName;
			}

			if (IsChanged)
			{
				windowTitle += " *";
			}

			return windowTitle;
		}

		private static void AskIfResourceShouldBeAddedToSourceControl(ResourceID id)
		{
			DialogResult result = MessageBox.Show(
				string.Format("Should the resource\n{0}\n be added to source control?", GetDisplayNameForResource(id)),
				"Add to source control?",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question);

			if (result == DialogResult.Yes)
			{
				if (!ResourceSourceControl.AddToSourceControl(SourceControl.Instance, id))
				{
					MessageBox.Show("The resource could not be added to source control.", "Add to source control failed!");
				}
			}
		}
	}
}
