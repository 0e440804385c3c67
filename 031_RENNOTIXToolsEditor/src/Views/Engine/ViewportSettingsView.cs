/*
 * Docked editor panel that lists viewport settings presets in a drop-down and edits the selected
 * one in a property grid. The controller supplies the presets, the property bag shown in the grid
 * and the active viewport. Adding, removing and editing presets go through the controller, and
 * each of these handlers ends by calling StoreSettings. The grid reads and writes values through
 * GetValue and SetValue handlers on the bag. These handlers first match a runtime parameter by
 * name and otherwise use reflection on a ViewportSettings property of the same name. A preset the
 * user picks becomes the design or play-mode viewport, but selections made in answer to the
 * controller's ViewportApplied event are flagged so they are not assigned back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
	internal class ViewportSettingsView : DockWindow
	{
        private readonly ViewportController viewportController;
        /// <summary>
        /// While set, marks a selection change as coming from the controller, so OnSelectChange
        /// skips reassigning the design or play-mode viewport.
        /// </summary>
        private ScopeFlag updatingIndex = new ScopeFlag();
        /// <summary>
        /// The preset the property bag handlers read and write; UpdateFromSelectedItem keeps it in
        /// step with the list selection.
        /// </summary>
        private ViewportSettings selectedSettings;

		public ViewportSettingsView(ViewportController controller)
		{
			InitializeComponent();

            viewportController = controller;
            viewportController.ViewportApplied += viewportcontroller_ViewportApplied;
            viewportController.ViewportSettingsProperties.ValueChanged += viewportController_ViewportSettingsProperties_ValueChanged;
            // SelectedIndexChanged is already wired by InitializeComponent, so the first fill runs
            // OnSelectChange and binds the grid.
            PopulateList();
		}

        /// <summary>
        /// Rebuilds the list from the controller and reselects the active viewport, or the first
        /// entry when none is active; an empty list leaves nothing selected.
        /// </summary>
        private void PopulateList()
        {
            viewportList.Items.Clear();

            viewportList.Items.AddRange(viewportController.Viewports);

            if (viewportController.ActiveViewport != null)
            {
                viewportList.SelectedItem = viewportController.ActiveViewport;
            }
            else if (viewportList.Items.Count > 0)
            {
                viewportList.SelectedIndex = 0;
            }
        }

        #region ui responce

        private void OnAdd(object sender, EventArgs e)
        {
            DialogQuestion userQuestion = new DialogQuestion(
                "Create New Viewport Setting?",
                "Copy a preset from current settings or create a new default preset?",
                new string[] { "Copy Current", "Create Default", "Cancel" },
                "Copy Current"
            );

            ViewportSettings newSettings;
            // Answer 0 clones the current settings and answer 1 builds defaults; any other answer,
            // such as Cancel, returns with nothing changed.
            switch(Dialog.Ask(userQuestion))
            {
                case 0: // copy
                    newSettings = viewportController.CreateClonedViewportSettings();
                    // The base name is passed through GetUniqueName, so copying a preset named
                    // Main asks for "Copy of Main" and accepts whatever unique variant comes back.
                    newSettings.Name = viewportController.GetUniqueName("Copy of " + viewportController.ActiveViewport.Name);
                    break;
                case 1: // create default
                    newSettings = viewportController.CreateDefaultViewportSettings();
                    newSettings.Name = viewportController.GetUniqueName("New Viewport");
                    break;
                default: // ignore
                    return;
            }

            viewportController.AddViewport(newSettings);

            // Selecting the new entry fires OnSelectChange, which makes it the design or play-mode
            // viewport.
            int index = viewportList.Items.Add(newSettings);
            viewportList.SelectedIndex = index;

            viewportController.StoreSettings();
        }

        private void OnRemove(object sender, EventArgs e)
        {
            ViewportSettings settings = viewportList.SelectedItem as ViewportSettings;
            // Refusing when one entry is left keeps the list from ever becoming empty.
            if (viewportList.Items.Count == 1)
            {
                Dialog.ShowError("Cannot remove last viewport");
                return;
            }
            else if (settings != null)
            {
                DialogQuestion removeQuestion = new DialogQuestion(
                    "Remove current viewport setting?",
                    "Remove current viewport setting? This action is not undoable.",
                    new string[] { "Yes", "No" },
                    "No"
                 );

                if (Dialog.Ask(removeQuestion) == 0)
                {
                    viewportList.Items.Remove(settings);
                    // At least two entries existed before the removal, so index 0 still holds a
                    // preset.
                    ViewportSettings newsettings = viewportList.Items[0] as ViewportSettings;

                    // The design and play-mode references are moved to the first remaining preset
                    // before the controller drops the removed one, so neither is left pointing at
                    // it.
                    if (settings == viewportController.DesignViewport)
                        viewportController.DesignViewport = newsettings;
                    if (settings == viewportController.PlaymodeViewport)
                        viewportController.PlaymodeViewport = newsettings;

                    viewportController.RemoveViewport(settings);

                    viewportList.SelectedIndex = 0;
                }
            }

            // Runs even when nothing was removed.
            viewportController.StoreSettings();
        }

        /// <summary>
        /// The grid is rebound first. For user selections only, the chosen preset then becomes the
        /// design viewport while play is stopped, and otherwise the play-mode viewport.
        /// </summary>
        private void OnSelectChange(object sender, EventArgs e)
        {
            UpdateFromSelectedItem();

            if (!updatingIndex.IsSet)
            {
                //Playmode is DESIGN
                if (viewportController.EngineControllerList.PlayMode == PlayMode.Stopped)
                {
                    viewportController.DesignViewport = selectedSettings;
                }
                //Playmode is PLAY
                else
                {
                    viewportController.PlaymodeViewport = selectedSettings;
                }
            }
        }

        void viewportController_ViewportSettingsProperties_ValueChanged(PropertyBag newValue, PropertyBag oldValue)
        {
            UpdateFromSelectedItem();
        }
        
        void viewportcontroller_ViewportApplied(object sender, ViewportEventArgs e)
        {
            // IndexOf gives -1 when the active viewport is not in the list, and that index clears
            // the selection.
            int index = this.viewportList.Items.IndexOf(viewportController.ActiveViewport);
            using (updatingIndex.Set())
            {
                viewportList.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Moves the GetValue and SetValue handlers from the bag the grid showed to the
        /// controller's current bag, and records the selected preset. When neither the bag nor the
        /// preset changed it returns early, so handlers are not attached twice.
        /// </summary>
        void UpdateFromSelectedItem()
        {
            PropertyBag oldpropbag = (PropertyBag)propertyGrid.SelectedObject;
            PropertyBag newpropbag = (PropertyBag)viewportController.ViewportSettingsProperties;

            ViewportSettings newsettings = viewportList.SelectedItem as ViewportSettings;

            if (oldpropbag == newpropbag && selectedSettings == newsettings)
                return;

            if (oldpropbag != null)
            {
                oldpropbag.SetValue -= settingsProperties_SetValue;
                oldpropbag.GetValue -= settingsProperties_GetValue;
                // Clearing the grid and reassigning it after the handlers are attached makes it
                // read every value again from the new preset.
                propertyGrid.SelectedObject = null;
            }

            selectedSettings = newsettings;

            newpropbag.SetValue += settingsProperties_SetValue;
            newpropbag.GetValue += settingsProperties_GetValue;
            propertyGrid.SelectedObject = newpropbag;
        }

        void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            if(e.Index >= 0)
            {
                ViewportSettings settings = viewportList.Items[e.Index] as ViewportSettings;
                e.Graphics.DrawString(settings.Name, e.Font, Brushes.Black, e.Bounds, StringFormat.GenericDefault);
                e.DrawFocusRectangle();
            }
        }

        void OnMeasureItem(object sender, MeasureItemEventArgs e)
        { }

        /// <summary>
        /// After a grid edit this notifies the controller and reapplies the active viewport if that
        /// preset was edited. It then rebuilds the list so a changed name shows. The rebuild
        /// reselects the active viewport, which may differ from the edited preset.
        /// </summary>
        void OnPropertyValueChange(object s, PropertyValueChangedEventArgs e)
        {
            viewportController.RaisePropertyChanged((ViewportSettings)viewportList.SelectedItem);
            if (viewportList.SelectedItem == viewportController.ActiveViewport)
            {
                viewportController.ReApplyActiveViewport();
            }

            PopulateList();
            viewportController.StoreSettings();
        }
        
        #endregion

        #region settings property events

        /// <summary>
        /// A property whose name matches one of the preset's defined runtime parameters is read
        /// through that parameter's mapping, which converts the stored value to its grid form. Any
        /// other name is read by reflection from the ViewportSettings property of the same name.
        /// Nothing is set while no preset is selected.
        /// </summary>
        void settingsProperties_GetValue(object sender, PropertySpecEventArgs e)
        {
            if (selectedSettings != null)
            {
                foreach (string name in selectedSettings.DefinedRuntimeParameters)
                {
                    if (e.Property.Name == name)
                    {
                        ViewportRuntimeParameterMapping mapping = viewportController.ViewportRuntimeParameterMappings.GetMapping(name);
                        e.Value = mapping.ToPropertyValue(selectedSettings[name]);
                        return;
                    }
                }

                PropertyInfo pi = typeof(ViewportSettings).GetProperty(e.Property.Name);
                e.Value = pi.GetValue(selectedSettings, null);
            }
        }

        /// <summary>
        /// Uses the same lookup order as GetValue. FromPropertyValue converts the grid value back
        /// before it is stored under the parameter name, and other names are written by reflection.
        /// </summary>
        void settingsProperties_SetValue(object sender, PropertySpecEventArgs e)
        {
            if (selectedSettings != null)
            {
                foreach (string name in selectedSettings.DefinedRuntimeParameters)
                {
                    if (e.Property.Name == name)
                    {
                        ViewportRuntimeParameterMapping mapping = viewportController.ViewportRuntimeParameterMappings.GetMapping(name);
                        selectedSettings[name] = mapping.FromPropertyValue(e.Value);
                        return;
                    }
                }

                PropertyInfo pi = typeof(ViewportSettings).GetProperty(e.Property.Name);
                pi.SetValue(selectedSettings, e.Value, null);
            }
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
            	components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary> 
		private void InitializeComponent() {
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.toolStripEx1 = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
			this.buttonAdd = new System.Windows.Forms.ToolStripButton();
			this.buttonDelete = new System.Windows.Forms.ToolStripButton();
			this.viewportList = new System.Windows.Forms.ComboBox();
			this.toolStripEx1.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Location = new System.Drawing.Point(0, 28);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(523, 354);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.OnPropertyValueChange);
			// 
			// toolStripEx1
			// 
			this.toolStripEx1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.toolStripEx1.AutoSize = false;
			this.toolStripEx1.ClickThrough = true;
			this.toolStripEx1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStripEx1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonAdd,
            this.buttonDelete});
			this.toolStripEx1.Location = new System.Drawing.Point(0, 0);
			this.toolStripEx1.Name = "toolStripEx1";
			this.toolStripEx1.Size = new System.Drawing.Size(522, 25);
			this.toolStripEx1.TabIndex = 1;
			this.toolStripEx1.Text = "toolStripEx1";
			// 
			// buttonAdd
			// 
			this.buttonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.buttonAdd.Image = global::RENNOTIX.Tools.Editor.Properties.Resources.televisionPlus;
			this.buttonAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(23, 22);
			this.buttonAdd.ToolTipText = "Create new settings";
			this.buttonAdd.Click += new System.EventHandler(this.OnAdd);
			// 
			// buttonDelete
			// 
			this.buttonDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.buttonDelete.Image = global::RENNOTIX.Tools.Editor.Properties.Resources.televisionDelete;
			this.buttonDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(23, 22);
			this.buttonDelete.ToolTipText = "Delete current settings";
			this.buttonDelete.Click += new System.EventHandler(this.OnRemove);
			// 
			// viewportList
			// 
			this.viewportList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.viewportList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.viewportList.FormattingEnabled = true;
			this.viewportList.Location = new System.Drawing.Point(56, 2);
			this.viewportList.Name = "viewportList";
			this.viewportList.Size = new System.Drawing.Size(460, 21);
			this.viewportList.TabIndex = 2;
			this.viewportList.SelectedIndexChanged += new System.EventHandler(this.OnSelectChange);
			// 
			// ViewportSettingsView
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.viewportList);
			this.Controls.Add(this.toolStripEx1);
			this.Controls.Add(this.propertyGrid);
			this.Name = "ViewportSettingsView";
			this.Size = new System.Drawing.Size(522, 382);
			this.Tag = "Help: Viewport Settings";
			this.Text = "Viewport Settings";
			this.toolStripEx1.ResumeLayout(false);
			this.toolStripEx1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Shows the controller's property bag; its PropertyValueChanged event drives
		/// OnPropertyValueChange.
		/// </summary>
		private PropertyGrid propertyGrid;
		private ToolStripEx toolStripEx1;
		private ToolStripButton buttonAdd;
		private ToolStripButton buttonDelete;
		/// <summary>
		/// Holds the ViewportSettings objects themselves; SelectedIndexChanged drives
		/// OnSelectChange.
		/// </summary>
		private ComboBox viewportList;
	}
}
