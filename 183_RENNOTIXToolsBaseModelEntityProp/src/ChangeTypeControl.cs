/*
 * Shows a list of entity types and lets the user pick one to change to. SetTypes loads the types
 * for the given resource IDs, fills the list, sizes the control and disables the button. Selecting
 * a row enables the button, and clicking it raises TypeSelected with the ResourceID stored in that
 * row's Tag.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using GenericDelegates = RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    internal class ChangeTypeControl : UserControl
    {
        private IContainer components = null;
        private Panel pnlButtons;
        private Button btnChange;
        private Label label1;
        private ListView lvTypes;
        private ColumnHeader chName;
        private ColumnHeader chTypeResource;

        public ChangeTypeControl()
        {
            InitializeComponent();
        }

        public void SetTypes(IEnumerable<ResourceID> types)
        {
            // The set is only used for the load call; the loop below walks the original sequence,
            // so a repeated ID gives repeated rows.
            var distinctTypes = new Set<ResourceID>(types);

            var entityTypes = EntityTypeManager.Instance.LoadEntityTypes(distinctTypes);

            lvTypes.BeginUpdate();
            lvTypes.Items.Clear();
            EntityType entityType;
            ListViewItem item;
            foreach (var type in types)
            {
                entityType = entityTypes[type];
                // IDs with no loaded entity type get no row.
                if (entityType != null)
                {
                    item = new ListViewItem(entityType.GetShortDisplayName());
                    item.SubItems.Add(type.ToString());
                    item.Tag = type;
                    lvTypes.Items.Add(item);
                }
            }
            lvTypes.EndUpdate();

            lvTypes.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

            // The 20 leaves room beside the columns; with the designer widths, 150 + 230 + 20 =
            // 400, which lies inside the 200 to 500 clamp.
            var width = chName.Width + chTypeResource.Width + 20;
            MinimumSize = new Size(Math.Min(500, Math.Max(200, width)), 250);

            // A refilled list starts with nothing focused, so the button stays off until
            // lvTypes_SelectedIndexChanged sees a focused item.
            lvTypes.FocusedItem = null;
            btnChange.Enabled = false;
        }

        public event GenericDelegates.VoidFunc<ResourceID> TypeSelected;

        #region User interface

        private void pnlButtons_SizeChanged(object sender, EventArgs e)
        {
            // Centers the button, e.g. a 400x29 panel and a 104x23 button give (148, 3).
            btnChange.Location = new Point(
                (pnlButtons.Width - btnChange.Width) / 2,
                (pnlButtons.Height - btnChange.Height) / 2);
        }

        private void lvTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnChange.Enabled = lvTypes.FocusedItem != null;
        }

        private void btnChange_Click(object sender, EventArgs e)
        {
            G2Debug.Assert(TypeSelected != null);
            // The cast relies on SetTypes having stored a ResourceID in every row's Tag.
            TypeSelected((ResourceID)lvTypes.FocusedItem.Tag);
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlButtons = new Panel();
            this.label1 = new Label();
            this.lvTypes = new ListView();
            this.btnChange = new Button();
            this.chName = new ColumnHeader();
            this.chTypeResource = new ColumnHeader();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnChange);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new Point(0, 221);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(400, 29);
            this.pnlButtons.TabIndex = 0;
            this.pnlButtons.SizeChanged += new EventHandler(this.pnlButtons_SizeChanged);
            // 
            // label1
            // 
            this.label1.BackColor = SystemColors.ControlDark;
            this.label1.Dock = DockStyle.Top;
            this.label1.ForeColor = SystemColors.ControlLightLight;
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(0, 1, 0, 0);
            this.label1.Size = new Size(400, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select type";
            // 
            // lvTypes
            // 
            this.lvTypes.Columns.AddRange(new ColumnHeader[] {
                this.chName,
                this.chTypeResource});
            this.lvTypes.Dock = DockStyle.Fill;
            this.lvTypes.FullRowSelect = true;
            this.lvTypes.Location = new Point(0, 17);
            this.lvTypes.MultiSelect = false;
            this.lvTypes.Name = "lvTypes";
            this.lvTypes.Size = new Size(400, 204);
            this.lvTypes.TabIndex = 2;
            this.lvTypes.UseCompatibleStateImageBehavior = false;
            this.lvTypes.View = View.Details;
            this.lvTypes.SelectedIndexChanged += new EventHandler(this.lvTypes_SelectedIndexChanged);
            // 
            // btnChange
            // 
            this.btnChange.Location = new Point(160, 2);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new Size(104, 23);
            this.btnChange.TabIndex = 0;
            this.btnChange.Text = "Change type";
            this.btnChange.UseVisualStyleBackColor = true;
            this.btnChange.Click += new EventHandler(this.btnChange_Click);
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 150;
            // 
            // chTypeResource
            // 
            this.chTypeResource.Text = "Type resource";
            this.chTypeResource.Width = 230;
            // 
            // ChangeTypeControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.lvTypes);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlButtons);
            this.MinimumSize = new Size(200, 250);
            this.Name = "ChangeTypeControl";
            this.Size = new Size(400, 250);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
