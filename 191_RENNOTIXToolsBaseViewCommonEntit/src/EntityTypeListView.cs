/*
 * A form for editing a list of ResourceIDs that is shown as a dialog. The constructor copies the
 * caller's list into a ListBox, whose items are the only state. Up, Down and Remove change those
 * items, and a drag-drop adds the "entitytype" resource derived from a single dropped resource.
 * TypeList reads the items back. The caller's list is never changed, so the caller reads TypeList
 * after OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    /// <summary>
    /// Dialog editing an ordered list of aspect types: reorder, remove, and add by dropping a
    /// resource, which is taken as its "entitytype" derived resource.
    /// </summary>
    public sealed class EntityTypeListView : Form
    {
        private readonly ListBox typeListBox = new ListBox();

        public EntityTypeListView(IList<ResourceID> typeList)
        {
            Text = "Aspects";
            ClientSize = new Size(460, 300);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            typeListBox.SetBounds(12, 12, 355, 276);
            typeListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            typeListBox.AllowDrop = true;
            typeListBox.DragOver += typeListBox_DragOver;
            typeListBox.DragDrop += typeListBox_DragDrop;
            // Items are copied, so Cancel leaves the caller's list as it was.
            foreach (ResourceID type in typeList)
            {
                typeListBox.Items.Add(type);
            }
            Controls.Add(typeListBox);

            AddButton("Up", 12, (sender, e) => MoveSelected(-1));
            AddButton("Down", 41, (sender, e) => MoveSelected(1));
            AddButton("Remove", 70, (sender, e) => RemoveSelected());
            // OK and Cancel have no click handler; their DialogResult closes the dialog with that
            // result.
            AddButton("OK", 234, null).DialogResult = DialogResult.OK;
            AddButton("Cancel", 263, null).DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The types as the dialog shows them, in order.
        /// </summary>
        public IList<ResourceID> TypeList
        {
            get
            {
                var types = new List<ResourceID>();
                foreach (ResourceID type in typeListBox.Items)
                {
                    types.Add(type);
                }
                return types;
            }
        }

        private Button AddButton(string text, int y, EventHandler click)
        {
            var button = new Button { Text = text, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            // The buttons at y 234 and 263 (OK, Cancel) anchor to the bottom right and stay at the
            // bottom when the form is resized. Up, Down and Remove at 12, 41 and 70 stay at the
            // top.
            if (y > 200)
            {
                button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            }
            // x 373 is 6 pixels right of the list box, which ends at 12 + 355 = 367.
            button.SetBounds(373, y, 75, 25);
            if (click != null)
            {
                button.Click += click;
            }
            Controls.Add(button);
            return button;
        }

        private void MoveSelected(int offset)
        {
            int index = typeListBox.SelectedIndex;
            int newIndex = index + offset;
            // Returns when nothing is selected (index -1), or when the move would leave the list.
            // For example, Up on index 0 gives -1, and Down on the last item gives Count.
            if (index < 0 || newIndex < 0 || newIndex >= typeListBox.Items.Count)
            {
                return;
            }
            object item = typeListBox.Items[index];
            typeListBox.Items.RemoveAt(index);
            typeListBox.Items.Insert(newIndex, item);
            // The moved item is reselected, so repeated clicks keep moving the same item.
            typeListBox.SelectedIndex = newIndex;
        }

        private void RemoveSelected()
        {
            if (typeListBox.SelectedIndex >= 0)
            {
                typeListBox.Items.RemoveAt(typeListBox.SelectedIndex);
            }
        }

        private static ResourceID GetDroppedType(DragEventArgs e)
        {
            var resources = e.Data.GetData(typeof(List<ResourceID>)) as List<ResourceID>;
            // Rejects data that is not a List<ResourceID>, lists with more or fewer than one
            // entry, a null entry and derived resources. The dropped resource is never listed
            // itself; only its derived "entitytype" resource is.
            if (resources == null || resources.Count != 1 || resources[0] == null || resources[0].IsDerived)
            {
                return null;
            }
            return resources[0].CreateDerivedResourceID("entitytype");
        }

        private void typeListBox_DragOver(object sender, DragEventArgs e)
        {
            ResourceID type = GetDroppedType(e);
            // The Copy cursor appears only for a type not yet listed; Contains compares the items
            // with Equals.
            e.Effect = type != null && !typeListBox.Items.Contains(type) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void typeListBox_DragDrop(object sender, DragEventArgs e)
        {
            ResourceID type = GetDroppedType(e);
            // The checks are repeated on drop, so a duplicate is never added even if DragOver was
            // skipped.
            if (type != null && !typeListBox.Items.Contains(type))
            {
                typeListBox.Items.Add(type);
            }
        }
    }
}
