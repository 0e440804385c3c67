/*
 * Combines a borderless text box with a type label and a small drop button docked on the right, so
 * a value can be edited together with a chosen type. SetTypesMenu fills the context menu and shows
 * or hides the type controls; clicking the button or label opens that menu. Picking an item raises
 * TypeSelected with the item's type string but does not change the label, so listeners must set
 * Type themselves. OnSizeChanged lays out the text box and reruns whenever the type controls
 * change visibility or the label resizes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    public partial class ResourceIDPropertyEditorControl : UserControl
    {
        public ResourceIDPropertyEditorControl()
        {
            InitializeComponent();
        }

        bool dropdownVisible = true;

        public bool DropdownVisible
        {
            get
            {
                return dropdownVisible;
            }

            set
            {
                if (value != dropdownVisible)
                {
                    dropdownVisible = value;
                    btnTypes.Visible = dropdownVisible;
                    lblType.Visible = dropdownVisible;
                    // Rerun the layout so the text box widens or narrows to match the shown or
                    // hidden type controls.
                    OnSizeChanged(EventArgs.Empty);
                }
            }
        }

        public bool DropdownEnabled
        {
            get
            {
                return btnTypes.Enabled;
            }
            set
            {
                btnTypes.Enabled = value;
                lblType.Enabled = value;
                // The label has no other disabled look, so its text colour is greyed by hand.
                lblType.ForeColor = value ? SystemColors.ControlText : SystemColors.ControlDark;
            }
        }

        public void SetTypesMenu(ICollection<string> types)
        {
            cmTypes.Items.Clear();
            if (types == null || types.Count == 0)
            {
                // With no types the type controls are hidden and the text box takes the full
                // width.
                DropdownVisible = false;
                return;
            }

            DropdownVisible = true;
            foreach (string type in types)
            {
                // The tag carries the type string that OnMenuItemClicked reads back.
                var item = new ToolStripMenuItem(type, null, OnMenuItemClicked) { Tag = type };
                cmTypes.Items.Add(item);
            }
        }

		/// <summary>
		/// Only the label text; choosing a menu item does not update it.
		/// </summary>
		public string Type 
		{
			get 
			{
				return lblType.Text;	
			}
			set
			{
				lblType.Text = value;
			}
		}

		public event GenericDelegates.VoidFunc<string> TypeSelected;

        private void OnMenuItemClicked(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            G2Debug.Assert(item != null);
            string type = item.Tag as string;
            G2Debug.Assert(!string.IsNullOrEmpty(type));
            if (TypeSelected != null)
            {
                TypeSelected(type);
            }
        }


        /// <summary>
        /// At the designer size, width 364 with button 15 and label 31 gives text box width
        /// 364-15-31-2=316, and height 20 with text box 13 gives Y=(20-13)/2=3.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            Rectangle bounds = new Rectangle();
            Size client = ClientSize;
            bounds.Y = (client.Height - edText.Height) / 2;
            if (dropdownVisible)
            {
                client = ClientSize;
                bounds.Width = client.Width - btnTypes.Width - lblType.Width - 2;
            }
            else
            {
                bounds.Width = ClientSize.Width;
            }
            bounds.Height = edText.Height;
            edText.Bounds = bounds;
            base.OnSizeChanged(e);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            edText.BackColor = BackColor;
            base.OnBackColorChanged(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            edText.Font = Font;
            lblType.Font = Font;
            base.OnFontChanged(e);
        }

        private void btnTypes_Click(object sender, EventArgs e)
        {
            // With one type or none there is nothing to choose, so the menu is not shown.
            if (cmTypes.Items.Count > 1)
            {
                Point loc = new Point(0, lblType.Height);
                cmTypes.Show(lblType, loc);
            }
        }

        private void lblType_SizeChanged(object sender, EventArgs e)
        {
            OnSizeChanged(EventArgs.Empty);
        }

        private void lblType_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicking the label returns focus to the text box.
            edText.Focus();
        }
    }
}
