/*
 * SelectDialog is a modal list dialog that lets the user pick several items with checkboxes, or
 * one item by row selection, from any sequence. Each item is shown as a ListViewItem whose Tag
 * holds the original object, which is read back after OK. Before showing, ResizeDialog fits the
 * form to the content width and row count. The static lastPosition makes every instance reopen
 * where the previous one closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
    public class SelectDialog : Form
    {
        /// <summary>
        /// Shared across all instances, and updated whenever a dialog closes, whether by OK or
        /// Cancel.
        /// </summary>
        static Point? lastPosition = null;

        private IContainer components;
        private Label label1;
        private Panel panel1;
        private Button btnOK;
        private Button btnCancel;
        private ListView lvItems;
        private ColumnHeader columnHeader1;
        private Button btnNone;
        private Button btnAll;

        public SelectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true on OK, after replacing the contents of selection with the checked items in
        /// list order. On Cancel, selection is left as it was.
        /// </summary>
        public bool SelectItems<T>(string message, IEnumerable<T> items, Converter<T, string> converter, ICollection<T> selection)
        {
            G2Debug.Assert((items != null) && items.Any() && (selection != null), "G2Debug.Assert(items != null && items.Any() && selection != null);");

            if (string.IsNullOrEmpty(message))
            {
                label1.Visible = false;
            }
            else
            {
                label1.Visible = true;
                label1.Text = message;
            }

            lvItems.MultiSelect = true;
            lvItems.CheckBoxes = true;

            lvItems.BeginUpdate();
            foreach (T item in items)
            {
                ListViewItem lvItem = new ListViewItem();

                if (converter != null)
                {
                    lvItem.Text = converter(item);
                }
                else
                {
                    lvItem.Text = item.ToString();
                }

                lvItem.Tag = item;

                lvItems.Items.Add(lvItem);

                // Initial check state comes from the caller's collection, so its Contains and
                // equality rules decide what starts checked.
                lvItem.Checked = selection.Contains(item);
            }
            lvItems.EndUpdate();

            ResizeDialog();

            if (this.ShowDialog() == DialogResult.OK)
            {
                lastPosition = this.Location;

                selection.Clear();
                foreach (ListViewItem lvItem in lvItems.CheckedItems)
                {
                    // The cast is from Tag, which holds the original item, so the caller gets its
                    // own objects back rather than display strings.
                    selection.Add((T)lvItem.Tag);
                }

                return true;
            }

            lastPosition = this.Location;

            return false;
        }

        /// <summary>
        /// Returns true and sets selected only if OK is pressed with exactly one highlighted row.
        /// Otherwise selected is unchanged.
        /// </summary>
        public bool SelectSingleItem<T>(string message, IEnumerable<T> items, Converter<T, string> converter, ref T selected)
        {
            G2Debug.Assert((items != null) && !EnumerableUtil.IsNullOrEmpty(items), "G2Debug.Assert(items != null && !EnumerableUtil.IsNullOrEmpty(items));");

            if (string.IsNullOrEmpty(message))
            {
                label1.Visible = false;
            }
            else
            {
                label1.Visible = true;
                label1.Text = message;
            }

            lvItems.MultiSelect = false;
            lvItems.CheckBoxes = false;

            lvItems.BeginUpdate();
            foreach (T item in items)
            {
                ListViewItem lvItem = new ListViewItem();

                if (converter != null)
                {
                    lvItem.Text = converter(item);
                }
                else
                {
                    lvItem.Text = item.ToString();
                }

                lvItem.Tag = item;

                lvItems.Items.Add(lvItem);

                // Null is matched against null, and non-null values are compared with Equals.
                lvItem.Checked = ((selected == null) && (item == null)) || ((selected != null) && selected.Equals(item));
            }
            lvItems.EndUpdate();

            ResizeDialog();

            if (this.ShowDialog() == DialogResult.OK)
            {
                lastPosition = this.Location;

                // Because MultiSelect is off, the count is 0 or 1. OK with nothing highlighted
                // returns false.
                if (lvItems.SelectedItems.Count == 1)
                {
                    selected = (T)lvItems.SelectedItems[0].Tag;
                    return true;
                }
            }

            lastPosition = this.Location;

            return false;
        }

        private void ResizeDialog()
        {
            // Sizing the column to its widest text gives the width the form must fit.
            columnHeader1.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);

            const int BORDER_SIZE = 8;
            if (columnHeader1.Width > lvItems.Width - BORDER_SIZE)
            {
                // For example, a 400-pixel column in a 324-pixel list needs 408 − 324 = 84 extra
                // pixels of form width. The form's MaximumSize of 600×500 still caps it.
                int extraWidth = (columnHeader1.Width + BORDER_SIZE) - lvItems.Width;
                this.Width += extraWidth;
            }

            int oldHeight = lvItems.Height;
            // Relies on at least one item being present, as both callers assert.
            Rectangle itemRect = lvItems.GetItemRect(0);
            // This is the height change needed to show every row. With 5 rows of 16 pixels and an
            // old height of 153, it is 80 + 4 − 153 = −69, and MinimumSize stops the shrinking at
            // 250.
            int newHeight = lvItems.Items.Count * itemRect.Height + 4 - oldHeight;
            if (columnHeader1.Width > lvItems.Width - BORDER_SIZE)
            {
                newHeight += 20; // be sure to compensate for horizontal scroll bar
            }
            this.Height += newHeight;

            if (lastPosition.HasValue)
            {
                // Manual placement overrides CenterParent, so a later dialog opens where the last
                // one was closed.
                this.StartPosition = FormStartPosition.Manual;
                this.Location = lastPosition.Value;
            }
        }

        private void SetAllChecked(bool check)
        {
            lvItems.BeginUpdate();
            foreach (ListViewItem lvItem in lvItems.Items)
            {
                lvItem.Checked = check;
            }
            lvItems.EndUpdate();
        }

        private void btnAll_Click(object sender, EventArgs e)
        {
            SetAllChecked(true);
        }

        private void btnNone_Click(object sender, EventArgs e)
        {
            SetAllChecked(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.btnNone = new Button();
            this.btnAll = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.lvItems = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(5, 5);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(0, 0, 0, 4);
            this.label1.Size = new Size(99, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "This is a Question?";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnNone);
            this.panel1.Controls.Add(this.btnAll);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(5, 176);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(324, 33);
            this.panel1.TabIndex = 1;
            // 
            // btnNone
            // 
            this.btnNone.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnNone.Location = new Point(63, 8);
            this.btnNone.Name = "btnNone";
            this.btnNone.Size = new Size(60, 25);
            this.btnNone.TabIndex = 3;
            this.btnNone.TabStop = false;
            this.btnNone.Text = "None";
            this.btnNone.UseVisualStyleBackColor = true;
            this.btnNone.Click += new EventHandler(this.btnNone_Click);
            // 
            // btnAll
            // 
            this.btnAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnAll.Location = new Point(0, 8);
            this.btnAll.Margin = new Padding(3, 3, 0, 3);
            this.btnAll.Name = "btnAll";
            this.btnAll.Size = new Size(60, 25);
            this.btnAll.TabIndex = 2;
            this.btnAll.TabStop = false;
            this.btnAll.Text = "All";
            this.btnAll.UseVisualStyleBackColor = true;
            this.btnAll.Click += new EventHandler(this.btnAll_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(168, 9);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(249, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lvItems
            // 
            this.lvItems.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
            this.lvItems.Dock = DockStyle.Fill;
            this.lvItems.FullRowSelect = true;
            this.lvItems.HeaderStyle = ColumnHeaderStyle.None;
            this.lvItems.LabelWrap = false;
            this.lvItems.Location = new Point(5, 23);
            this.lvItems.Name = "lvItems";
            this.lvItems.ShowGroups = false;
            this.lvItems.Size = new Size(324, 153);
            this.lvItems.TabIndex = 0;
            this.lvItems.UseCompatibleStateImageBehavior = false;
            this.lvItems.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 1000;
            // 
            // SelectDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(334, 214);
            this.Controls.Add(this.lvItems);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MaximumSize = new Size(600, 500);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(350, 250);
            this.Name = "SelectDialog";
            this.Padding = new Padding(5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
