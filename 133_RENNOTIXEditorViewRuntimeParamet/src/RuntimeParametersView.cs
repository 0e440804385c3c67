/*
 * Shows the runtime parameters held by the singleton RuntimeParameterManager in a docked property
 * grid, with a favorites group first and then the parameters grouped by category. The constructor
 * subscribes to the manager's list and value events and Dispose unsubscribes them. A list change
 * rebuilds the whole grid, while a value change updates the matching rows in place. Typing in the
 * search box enables a half-second timer whose tick rebuilds the grid with a wildcard filter. Grid
 * edits, the context menu and the Delete key all reach the manager by the full parameter name
 * stored in each row's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VisualHint.SmartPropertyGrid;

using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Editor.View.RuntimeParameters
{
	public class RuntimeParametersView : DockWindow, IKeyboardShortcutScope
	{
		#region Windows Forms Designer generated code

		private System.ComponentModel.IContainer components;
		private VisualHint.SmartPropertyGrid.PropertyGrid propGrid;
		private System.Windows.Forms.TextBox varFilter;
		private System.Windows.Forms.Timer filterTimer;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ContextMenuStrip propertyContextMenu;
		/// <summary>
		/// Bold copy of the grid font that marks rows whose value differs from the initial value;
		/// created in the constructor and disposed by this view.
		/// </summary>
		private readonly Font boldFont;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				boldFont.Dispose();
				// The manager is a singleton that outlives this view, so without unsubscribing it
				// would keep calling handlers on a disposed grid.
				Singleton<RuntimeParameterManager>.Instance.RuntimeParameterListChanged -= runtimeParameterManager_ListChanged;
				Singleton<RuntimeParameterManager>.Instance.RuntimeParameterValueChanged -= runtimeParameterManager_ValueChanged;
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.propGrid = new VisualHint.SmartPropertyGrid.PropertyGrid();
			this.propertyContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.varFilter = new System.Windows.Forms.TextBox();
			this.filterTimer = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// propGrid
			// 
			this.propGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right));
			this.propGrid.AutoScroll = true;
			this.propGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.propGrid.CommentsBackColor = System.Drawing.SystemColors.Control;
			this.propGrid.CommentsForeColor = System.Drawing.SystemColors.ControlText;
			this.propGrid.CommentsHeight = 100;
			this.propGrid.CommentsVisibility = true;
			this.propGrid.DisplayMode = VisualHint.SmartPropertyGrid.PropertyGrid.DisplayModes.Categorized;
			this.propGrid.EllipsisMode = VisualHint.SmartPropertyGrid.PropertyGrid.EllipsisModes.TrailingText;
			this.propGrid.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.propGrid.GridBackColor = System.Drawing.SystemColors.Window;
			this.propGrid.GridDisabledForeColor = System.Drawing.SystemColors.GrayText;
			this.propGrid.GridForeColor = System.Drawing.SystemColors.ControlText;
			this.propGrid.HighlightedTextColor = System.Drawing.SystemColors.HighlightText;
			this.propGrid.LabelColumnWidth = 275;
			this.propGrid.LeftColumnWidth = 16;
			this.propGrid.CommentsLock = false;
			this.propGrid.Location = new System.Drawing.Point(12, 9);
			this.propGrid.MultiSelectMode = VisualHint.SmartPropertyGrid.PropertyGrid.MultiSelectModes.No;
			this.propGrid.Name = "propGrid";
			this.propGrid.PropertyVerticalMargin = 4;
			this.propGrid.ReadOnlyVisual = VisualHint.SmartPropertyGrid.PropertyGrid.ReadOnlyVisuals.Border;
			this.propGrid.SelectedBkgColor = System.Drawing.SystemColors.Highlight;
			this.propGrid.SelectedNotFocusedBkgColor = System.Drawing.SystemColors.ActiveBorder;
			this.propGrid.Size = new System.Drawing.Size(441, 469);
			this.propGrid.TabIndex = 1;
			this.propGrid.ToolbarVisibility = true;
			this.propGrid.ToolTipMode = VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.ComboHint;
			this.propGrid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.propGrid_MouseUp);
			this.propGrid.PropertyChangedEvent += new System.EventHandler<VisualHint.SmartPropertyGrid.PropertyChangedEventArgs>(this.propGrid_PropertyChangedEvent);
			// 
			// propertyContextMenu
			// 
			this.propertyContextMenu.Name = "propertyContextMenu";
			this.propertyContextMenu.Size = new System.Drawing.Size(61, 4);
			// 
			// varFilter
			// 
			this.varFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.varFilter.Location = new System.Drawing.Point(300, 10);
			this.varFilter.Name = "varFilter";
			this.varFilter.Size = new System.Drawing.Size(153, 20);
			this.varFilter.TabIndex = 2;
			this.varFilter.TextChanged += new System.EventHandler(this.varFilter_TextChanged);
			// 
			// filterTimer
			// 
			this.filterTimer.Interval = 500;
			this.filterTimer.Tick += new System.EventHandler(this.filterTimer_Tick);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(253, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Search:";
			// 
			// RuntimeParametersView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.varFilter);
			this.Controls.Add(this.propGrid);
			this.Name = "RuntimeParametersView";
			this.Size = new System.Drawing.Size(465, 490);
			this.Tag = "Help: Runtime Parameters";
			this.Text = "Runtime Parameters";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public RuntimeParametersView()
		{
			InitializeComponent();
			Singleton<RuntimeParameterManager>.Instance.RuntimeParameterListChanged += runtimeParameterManager_ListChanged;
			Singleton<RuntimeParameterManager>.Instance.RuntimeParameterValueChanged += runtimeParameterManager_ValueChanged;
			boldFont = new Font(propGrid.Font, FontStyle.Bold);
		}

		protected void runtimeParameterManager_ListChanged()
		{
			// any property changes clear edits that are not yet applied to G2
			UpdateList();
		}

		/// <summary>
		/// Walks every grid row, including category rows whose null Tag never matches, so a
		/// parameter shown both under Favorites and under its category has both rows updated.
		/// </summary>
		protected void runtimeParameterManager_ValueChanged(RuntimeParameter parameter)
		{
			for (PropertyEnumerator prop = propGrid.FirstProperty; prop.Property != null; prop = prop.MoveNext())
			{
				if ((string)(prop.Property.Tag) == parameter.Name)
				{
					prop.Property.Value.SetValue(parameter.Value);
					prop.Property.Font = parameter.DiffersFromInitial ? boldFont : propGrid.Font;
					prop.Property.ForeColor = propGrid.ForeColor;
				}
			}
		}

		private void varFilter_TextChanged(object sender, EventArgs e)
		{
			// The rebuild happens on the timer tick 500 ms later, so a burst of keystrokes within
			// that time causes a single rebuild.
			filterTimer.Enabled = true;
		}

		private void filterTimer_Tick(object sender, EventArgs e)
		{
			// Disabled before rebuilding so that each enable produces exactly one tick.
			filterTimer.Enabled = false;
			UpdateList();
		}

		private void UpdateList()
		{
			RuntimeParameterManager rpManager = Singleton<RuntimeParameterManager>.Instance;

			if (varFilter.Text.Length > 0)
			{
				// Spaces and '*' both act as wildcards. For example, "ab cd" becomes "ab*cd",
				// escapes to "ab\*cd", and then becomes "ab.*cd". The match is case-insensitive
				// and unanchored, so it can match anywhere in the full Name.
				string regex = Regex.Escape(varFilter.Text.Replace(' ', '*'));
				regex = regex.Replace(Regex.Escape("*"), ".*");
				Regex rgx = new Regex(regex, RegexOptions.IgnoreCase);
				BuildPropertyGrid(rpManager.RuntimeParameters.
					Where(item => rgx.IsMatch(item.Name)).ToList());
			}
			else
			{
				BuildPropertyGrid(rpManager.RuntimeParameters);
			}
		}

		/// <summary>
		/// Builds the grid comment. For example, Description "Sets x", Name "A_B" and InitialValue
		/// 1 give "Sets x. (Runtime parameter: A_B)" followed by a blank line and "Initial Value:
		/// 1". An empty description starts directly with the parenthesis.
		/// </summary>
		private string FormatRuntimeParameterDescription(RuntimeParameter info)
		{
			string description = info.Description;
			if (description != String.Empty)
			{
				if (!description.EndsWith("."))
				{
					description += ".";
				}
				description += " ";
			}

			description = description + "(Runtime parameter: " + info.Name + ")\r\n\r\nInitial Value: " + info.InitialValue;

			return description;
		}

		private void BuildPropertyGrid(IEnumerable<RuntimeParameter> list)
		{
			// Copies the list before sorting so the caller's collection is left unchanged.
			List<RuntimeParameter> sortedList = new List<RuntimeParameter>(list);
			sortedList.Sort(CompareByCategoryAndName);

			// Redraws stay suppressed until the NoRefresh and EndUpdate pair at the end, so the
			// clear and refill appear as one update.
			propGrid.NoRefresh = true;
			propGrid.BeginUpdate();
			propGrid.DisplayMode = VisualHint.SmartPropertyGrid.PropertyGrid.DisplayModes.Categorized;
			propGrid.Clear();

			// Ids increase across the favorites and category rows, so every row added in this pass
			// gets a distinct id.
			int id = 0;
			string lastCategory = String.Empty;
			PropertyEnumerator rootCategory = null;

			// do Favorites first
			RuntimeParameterManager rpManager = Singleton<RuntimeParameterManager>.Instance;
			// Favorites are added regardless of the search filter.
			if (!rpManager.Favorites.ParameterNames.IsNullOrEmpty())
			{
				rootCategory = propGrid.AppendRootCategory(id, "[Favorites]");
				++id;
				foreach (string favName in rpManager.Favorites.ParameterNames)
				{
					RuntimeParameter favParam = rpManager.FindParameter(favName);
					if (favParam == null)
					{
						// A favorite with no matching parameter still gets a bold string row,
						// tagged with its name, so the context menu can remove it.
						PropertyEnumerator property = propGrid.AppendManagedProperty(rootCategory, id++, favName + "[FAVORITE NOT AVAILABLE]", typeof(string), "Engine not connected or value not present in runtime parameters.", "");
						property.Property.Font = boldFont;
						property.Property.Tag = favName;
					}
					else
					{
						string description = FormatRuntimeParameterDescription(favParam);
						PropertyEnumerator property = propGrid.AppendManagedProperty(rootCategory, id++, favParam.Name, favParam.GetValueType(), favParam.Value, description);
						property.Property.Font = favParam.DiffersFromInitial ? boldFont : propGrid.Font;
						property.Property.Tag = favParam.Name;
					}
				}
			}

			foreach (RuntimeParameter info in sortedList)
			{
				string currentCategory = info.Category;
				// A new root category starts whenever Category changes, ignoring case, from the
				// previous row. Rows therefore group only when the sort places them next to each
				// other, and that sort orders by the Name prefix before the first underscore.
				if (currentCategory.ToLowerInvariant() != lastCategory.ToLowerInvariant())
				{
					rootCategory = propGrid.AppendRootCategory(id, currentCategory);
					++id;
					lastCategory = currentCategory;
				}

				string description = FormatRuntimeParameterDescription(info);

				// The row shows ShortName, while the Tag holds the full Name used for all lookups.
				PropertyEnumerator property = propGrid.AppendManagedProperty(rootCategory, id, info.ShortName, info.GetValueType(), info.Value, description);
				property.Property.Font = info.DiffersFromInitial ? boldFont : propGrid.Font;
				property.Property.Tag = info.Name;
				++id;
			}

			propGrid.NoRefresh = false;
			propGrid.EndUpdate();
			propGrid.UpdateScrollBar();
			propGrid.Invalidate(true);
		}

		private static string GetName(RuntimeParameter info)
		{
			// Returns the text after the first underscore. For example, "A_B_C" gives "B_C". With
			// no underscore, IndexOf returns -1, so Substring(0) returns the whole name.
			return info.Name.Substring(info.Name.IndexOf('_') + 1);
		}

		private static string GetCategory(RuntimeParameter info)
		{
			// For example, "A_B_C" gives "A", and a name without an underscore gives
			// "Uncategorized".
			int underscorePos = info.Name.IndexOf('_');
			if (underscorePos != -1)
			{
				return info.Name.Substring(0, underscorePos);
			}
			else
			{
				return "Uncategorized";
			}
		}

		/// <summary>
		/// Sort comparison that orders by the category prefix and then by the remaining name, using
		/// string.CompareTo.
		/// </summary>
		private static int CompareByCategoryAndName(RuntimeParameter a, RuntimeParameter b)
		{
			int compareCat = GetCategory(a).CompareTo(GetCategory(b));
			if (compareCat != 0)
			{
				return compareCat;
			}
			else
			{
				return GetName(a).CompareTo(GetName(b));
			}
		}

		private void propGrid_PropertyChangedEvent(object sender, VisualHint.SmartPropertyGrid.PropertyChangedEventArgs e)
		{
			object newValue = e.PropertyEnum.Property.Value.GetValue();
			// The Tag carries the full parameter name, because the row label may be the short
			// name.
			string paramName = (string)(e.PropertyEnum.Property.Tag);
			Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue(paramName, newValue);
		}

		private void ShowContextMenu(Point clientPos)
		{
			// Items are rebuilt on each right-click so the favorites entry and the enabled state
			// of the reset entry match the clicked parameter.
			propertyContextMenu.Items.Clear();
			string paramName = (string)propertyContextMenu.Tag;

			// These other context menu events look up the selected item themselves, 
			// but that's not right for this context menu because it pops up at the right-click point, not the selected point
			// so we pull the associated item out of the Tag and find the parameter by name

			if (Singleton<RuntimeParameterManager>.Instance.Favorites.ParameterNames.Contains(paramName))
			{
				propertyContextMenu.Items.Add("Remove From Favorites", null, RemoveFromFavoritesMenuItemEvent);
			}
			else
			{
				propertyContextMenu.Items.Add("Add To Favorites", null, AddToFavoritesMenuItemEvent);
			}

			RuntimeParameter param = Singleton<RuntimeParameterManager>.Instance.FindParameter(paramName);
			propertyContextMenu.Items.Add(new ToolStripSeparator());
			// Reset is enabled only when the parameter exists and its value differs from the
			// initial value.
			propertyContextMenu.Items.Add(new ToolStripButton("Reset to Initial Value", null, ResetToInitialValueEvent) { Enabled = param != null && param.DiffersFromInitial });
			propertyContextMenu.Show(clientPos);
		}

		private void propGrid_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			Rectangle rect;
			PropertyEnumerator propertyEnumerator = propGrid.PropertyItemFromPoint(e.Location, out rect);
			if (propertyEnumerator == null || propertyEnumerator.Property == null)
			{
				return;
			}
			// Selecting the clicked row matters because the menu handlers act on
			// SelectedPropertyEnumerator, not on the click point.
			propGrid.SelectProperty((PropertyVisibleDeepEnumerator)propertyEnumerator);
			// Category rows have no Tag, so they get no menu.
			if (propertyEnumerator.Property.Tag != null)
			{
				propertyContextMenu.Tag = propertyEnumerator.Property.Tag;
				// The menu's Show(Point) expects screen coordinates, so the grid-relative mouse
				// point is converted first.
				ShowContextMenu(propGrid.PointToScreen(e.Location));
			}
		}

		/// <summary>
		/// Shared by the context menu and the Delete shortcut, so it acts on whichever row is
		/// currently selected.
		/// </summary>
		private void ResetToInitialValueEvent(object sender, EventArgs e)
		{
			PropertyVisibleDeepEnumerator prop = propGrid.SelectedPropertyEnumerator;
			if (prop != null && prop.Property != null && prop.Property.Tag != null)
			{
				string name = (string)prop.Property.Tag;
				RuntimeParameter param = Singleton<RuntimeParameterManager>.Instance.FindParameter(name);
				if (param != null)
				{
					Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue(param, param.InitialValue);
					propGrid.Invalidate();
				}
			}
		}

		private void AddToFavoritesMenuItemEvent(object sender, EventArgs e)
		{
			PropertyVisibleDeepEnumerator prop = propGrid.SelectedPropertyEnumerator;
			if (prop != null && prop.Property != null)
			{
				string name = (string)prop.Property.Tag;
				// The menu offers Add only when the name is not already a favorite. The favorites
				// are saved, and UpdateList rebuilds the grid so the Favorites group reflects the
				// change.
				Singleton<RuntimeParameterManager>.Instance.Favorites.ParameterNames.Add(name);
				Singleton<RuntimeParameterManager>.Instance.Favorites.Save();
				UpdateList();
			}
		}

		private void RemoveFromFavoritesMenuItemEvent(object sender, EventArgs e)
		{
			PropertyVisibleDeepEnumerator prop = propGrid.SelectedPropertyEnumerator;
			if (prop != null && prop.Property != null)
			{
				string name = (string)prop.Property.Tag;
				Singleton<RuntimeParameterManager>.Instance.Favorites.ParameterNames.Remove(name);
				Singleton<RuntimeParameterManager>.Instance.Favorites.Save();

				UpdateList();
			}
		}

		public bool HandleShortcutKey(Keys keys)
		{
			// Delete resets the selected parameter to its initial value. Returning true reports
			// the key as handled, and any other key is left unhandled.
			if (keys == Keys.Delete)
			{
				ResetToInitialValueEvent(null, null);
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			// Only key-down events are requested, which matches HandleShortcutKeyUp always
			// returning false.
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}
	}
}
