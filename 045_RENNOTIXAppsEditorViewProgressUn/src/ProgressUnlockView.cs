/*
 * Dock window that shows the caller's BindingList of progress unlock rows in a read-only grid,
 * with a tool strip and a context menu filled from the given action groups. Selection changes are
 * forwarded through SelectedProgressUnlockChanged with the current row. Double-clicking a cell in
 * the data-from or active/inactive column clicks the matching named action in the action manager.
 * Column widths are saved and restored per column name under the caller's prefix.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Apps.Editor.View.ProgressUnlock
{
	/// <summary>
	/// The Progress Unlock dock window: a tool strip of the service's toolbar group over a grid of
	/// the service's rows. Double-clicking a row's source or state cell runs the service's action
	/// for that column on the row.
	/// </summary>
	public class ProgressUnlockView : DockWindow, IUserCustomizable
	{
		/// <summary>
		/// Names looked up in the ActionManager on double-click; they must match the names the
		/// actions are registered under.
		/// </summary>
		private const string ONLINE_OVERRIDE_ACTION = "ProgressUnlockView.ActionOnlineOverrideActiveEngine";
		private const string UNLOCK_ACTION = "ProgressUnlockView.ActionUnlockActiveEngine";

		private readonly ToolStrip toolStrip;
		private readonly ContextMenuStrip contextMenu;
		private readonly DataGridView grid;
		private readonly DataGridViewTextBoxColumn nameColumn;
		private readonly DataGridViewTextBoxColumn onlineOverrideColumn;
		private readonly DataGridViewTextBoxColumn unlockedColumn;

		public event GenericDelegates.VoidFunc<ProgressUnlockInfo> SelectedProgressUnlockChanged;

		public ProgressUnlockView(BindingList<ProgressUnlockInfo> progressUnlocks, ActionGroup toolBarGroup, ActionGroup contextMenuGroup)
		{
			Text = "Progress Unlock";
			Name = "ProgressUnlockView";

			toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
			contextMenu = new ContextMenuStrip();

			// Name is used in the settings key, and DataPropertyName names the ProgressUnlockInfo
			// property the column shows.
			nameColumn = new DataGridViewTextBoxColumn { Name = "Name", HeaderText = "Entity", DataPropertyName = "Name", Width = 200 };
			onlineOverrideColumn = new DataGridViewTextBoxColumn { Name = "OnlineOverride", HeaderText = "Data from", DataPropertyName = "OnlineOverride", Width = 100 };
			unlockedColumn = new DataGridViewTextBoxColumn { Name = "Unlocked", HeaderText = "Active/Inactive", DataPropertyName = "Unlocked", Width = 120 };

			// Column generation is off so only the three columns below appear; single full-row
			// selection keeps CurrentRow the one selected row.
			grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				AutoGenerateColumns = false,
				ReadOnly = true,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				MultiSelect = false,
				RowHeadersVisible = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect,
				ContextMenuStrip = contextMenu
			};
			grid.Columns.AddRange(new DataGridViewColumn[] { nameColumn, onlineOverrideColumn, unlockedColumn });
			grid.DataSource = progressUnlocks;
			grid.SelectionChanged += grid_SelectionChanged;
			grid.CellDoubleClick += grid_CellDoubleClick;

			Controls.Add(grid);
			Controls.Add(toolStrip);

			// The action groups fill the tool strip and the context menu with their items.
			toolBarGroup.RegisterToolStrip(toolStrip);
			contextMenuGroup.RegisterToolStrip(contextMenu);
		}

		/// <summary>
		/// The row of the grid's current cell, or null when the grid has none.
		/// </summary>
		public ProgressUnlockInfo SelectedProgressUnlock
		{
			// Also null when the current row is not bound to a ProgressUnlockInfo.
			get { return grid.CurrentRow == null ? null : grid.CurrentRow.DataBoundItem as ProgressUnlockInfo; }
		}

		public void LoadSettings(string prefix, IUserSettings settings)
		{
			foreach (DataGridViewColumn column in grid.Columns)
			{
				int width;
				// The key is prefix + column name + Width, e.g. prefix PU. and column Unlocked
				// give PU.UnlockedWidth; a missing setting keeps the width set in the constructor.
				if (settings.TryGetSetting(prefix + column.Name + "Width", out width))
					column.Width = width;
			}
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
			foreach (DataGridViewColumn column in grid.Columns)
				settings.SetUserSetting(prefix + column.Name + "Width", column.Width);
		}

		private void grid_SelectionChanged(object sender, EventArgs e)
		{
			// Subscribers also get null when the grid has no current row.
			if (SelectedProgressUnlockChanged != null)
				SelectedProgressUnlockChanged(SelectedProgressUnlock);
		}

		private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// A row index of -1 is the header row, so double-clicking a header does nothing.
			if (e.RowIndex < 0)
				return;

			// The name column has no action.
			if (e.ColumnIndex == onlineOverrideColumn.Index)
				Singleton<ActionManager>.Instance.ClickAction(ONLINE_OVERRIDE_ACTION);
			else if (e.ColumnIndex == unlockedColumn.Index)
				Singleton<ActionManager>.Instance.ClickAction(UNLOCK_ACTION);
		}
	}
}
