using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Editor.Controls;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	public partial class StandardResourceEditorFrame : UserControl
	{
		#region Private Fields

		readonly List<ResourceID> draggedIDs = new List<ResourceID>();
		List<ResourceID> recentFiles = new List<ResourceID>();

		#endregion

		#region Public Constructors

		public StandardResourceEditorFrame()
		{
			InitializeComponent();
		}

		#endregion

		#region Protected Methods

		protected override void Dispose(bool disposing)
		{
			// The menu items are unhooked and cleared before the designer components are released.
			if (disposing)
			{
				if (recentFilesSelector != null)
				{
					ClearRecentFilesSelectorMenu();
				}
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
		

		#region Public Properties
		/// <summary>
		/// Replaces the whole list, keeping the input order and only IDs that exist in the resource
		/// database at this moment.
		/// </summary>
		public void SetRecentFiles(IEnumerable<string> items)
		{
			recentFiles.Clear();
			recentFiles.AddRange(
				items
				.Select(i => i.AsResourceID())
				.Where(id => Singleton<ResourceDatabase>.Instance.IsExistingFile(id)));
		}
		
		public IEnumerable<string> RecentFiles
		{
			// Returns a copy, so callers cannot change the list through it.
			get { return recentFiles.ConvertAll(item => item.ToString()); }
		}

		public void SetResourceName(string name, string extension)
		{
			this.extension = extension;

			newResourceButton.Text = "New " + name;
			saveResourceButton.Text = "Save " + name;
			saveAsResourceButton.Text = string.Format("Save {0} under a new name", name);
			checkOutResourceButton.Text = string.Format("Check {0} out from source control", name);
		}

		public void SetResourceID(string title, ResourceID id)
		{
			// Duplicates and empty IDs are never added, but the list has no size limit or
			// ordering, and an ID stays in its first position.
			if ((!ResourceID.IsNullOrEmpty(id)) && (!recentFiles.Contains(id)))
			{
				recentFiles.Add(id);
			}

			resourceNameText.Text = title;
			// This runs even when the ID is empty or not added to the list.
			resourceNameText.ToolTipText = id.AsString();
		}

		public void SetSourceControlStatus(bool enabled)
		{
			checkOutResourceButton.Enabled = enabled;
		}

		public void SetSaveStatus(bool enabled)
		{
			saveResourceButton.Enabled = enabled;
		}
		#endregion

		#region Public Events

		public event EventHandler NewResourceClicked;
		public event EventHandler SaveResourceClicked;
		public event EventHandler SaveAsResourceClicked;
		public event EventHandler CheckoutResourceClicked;
		public event EventHandler ResourceDropped;

		#endregion

		/// <summary>
		/// Raises the <see cref="E:NewResourceClicked"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void newResourceButton_Click(object sender, EventArgs e)
		{
			if (NewResourceClicked != null)
			{
				NewResourceClicked(sender, e);
			}
		}

		/// <summary>
		/// Handles the Click event of the saveResourceButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void saveResourceButton_Click(object sender, EventArgs e)
		{
			if (SaveResourceClicked != null)
			{
				SaveResourceClicked(sender, e);
			}
		}

		/// <summary>
		/// Handles the Click event of the saveAsResourceButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void saveAsResourceButton_Click(object sender, EventArgs e)
		{
			if (SaveAsResourceClicked != null)
			{
				SaveAsResourceClicked(sender, e);
			}
		}

		/// <summary>
		/// Handles the Click event of the checkOutResourceButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void checkOutResourceButton_Click(object sender, EventArgs e)
		{
			if (CheckoutResourceClicked != null)
			{
				CheckoutResourceClicked(sender, e);
			}
		}

		/// <summary>
		/// Handles the DragEnter event of the toolStrip1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
		private void toolStrip1_DragEnter(object sender, DragEventArgs e)
		{
			// The extension comes from SetResourceName; until that runs, the filter holds a single
			// null entry. The effect stays at its default unless the IDs are accepted.
			if (DragAndDropTools.TryGetResourceIDsFromDragOperation(e, draggedIDs, new[] { extension }))
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// Handles the DragDrop event of the toolStrip1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
		private void toolStrip1_DragDrop(object sender, DragEventArgs e)
		{
			if ((draggedIDs.Count > 0) && (ResourceDropped != null))
			{
				// Only the first dragged ID is passed on, and it is the sender rather than this
				// control. The list is the one filled in DragEnter, so a drop with no accepted
				// entry raises nothing.
				ResourceDropped(draggedIDs[0], EventArgs.Empty);
			}
		}

		/// <summary>
		/// Handles the Resize event of the toolStrip1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void toolStrip1_Resize(object sender, EventArgs e)
		{
			// The box fills the strip from its own left edge, minus a 10-pixel margin. For
			// example, a 348-pixel strip with the box at 200 leaves 138, with the inner box 5
			// narrower at 133.
			int availableSpace = toolStrip1.Width - (resourceNameText.TextBox.Left + 10);

			resourceNameText.Width = availableSpace;
			resourceNameText.TextBox.Width = availableSpace - 5;
		}
		
		/// <summary>
		/// Handles the DropDownOpening event of the recentFilesSelector control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void recentFilesSelector_DropDownOpening(object sender, EventArgs e)
		{
			// The menu is rebuilt each time it opens, so files that have gone missing since the
			// list was set are left out.
			ClearRecentFilesSelectorMenu();

			var items = recentFiles
				.Where(id => Singleton<ResourceDatabase>.Instance.IsExistingFile(id))
				.Select(id => new ToolStripMenuItem(id.DisplayName, null, OnRecentFilesClicked) {Tag = id});

			ListUtil.AddRange(recentFilesSelector.DropDownItems, items);
		}

		private void ClearRecentFilesSelectorMenu()
		{
			// Handlers are unhooked before the items are cleared, so the dropped menu items hold
			// no reference back to this control.
			foreach (ToolStripMenuItem item in recentFilesSelector.DropDownItems)
			{
				item.Click -= OnRecentFilesClicked;
			}
			recentFilesSelector.DropDownItems.Clear();
		}

		private void OnRecentFilesClicked(object sender, EventArgs e)
		{
			var item = sender as ToolStripMenuItem;

			if (item != null)
			{
				var id = item.Tag as ResourceID;

				if (!ResourceID.IsNullOrEmpty(id))
				{
					if (Singleton<ResourceDatabase>.Instance.IsExistingFile(id))
					{
						if (ResourceDropped != null)
						{
							// A recent-file pick is reported through the same event as a drop,
							// with the ID as sender.
							ResourceDropped(id, EventArgs.Empty);
						}
					}
					else
					{
						// A missing file is dropped from the list only when it is clicked; nothing
						// is raised for it.
						recentFiles.Remove(id);
					}
				}
			}
		}

		private string extension;
	}
}
