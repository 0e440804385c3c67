/*
 * Abstract base form for expose dialogs. The constructor lays out the fields from top to bottom
 * with a running y, then the entity list, Find Similar, OK and Cancel. Every listed entity shows
 * the result of CheckOperationAllowed. Changes to the name or to the template-root box recheck all
 * rows, and checking rows only enables or disables OK. OK checks the checked entities again, stops
 * with an error at the first one that is not allowed, and otherwise calls PerformExpose and closes
 * with OK. Subclasses fill the list through AddAffectedEntities and read the protected controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs
{
    /// <summary>
    /// Common form of the expose dialogs: name, display name, description (and contract) of the
    /// exposed item, a checked list of the affected entities with the constraint state of each, and
    /// OK/Cancel. Derived dialogs check and perform the expose for the checked entities.
    /// </summary>
    public abstract class BaseExposeDialog : Form
    {
        /// <summary>
        /// Protected so subclasses can fill and read them. The base class reads only
        /// nameComboBox.Text, which OK depends on.
        /// </summary>
        protected readonly ComboBox nameComboBox = new ComboBox();
        protected readonly TextBox displayNameTextBox = new TextBox();
        protected readonly TextBox descriptionTextBox = new TextBox();
        /// <summary>
        /// The contract row is hidden by default; a subclass makes it visible.
        /// </summary>
        protected readonly Label contractLabel = new Label();
        protected readonly ComboBox contractComboBox = new ComboBox();
        protected readonly CheckBox exposeToTemplateRootCheckBox = new CheckBox();
        protected readonly Button findSimilarButton = new Button();
        protected readonly ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Each item's Tag holds its Entity, which ListedEntities, CheckedEntities and UpdateStates
        /// cast back.
        /// </summary>
        private readonly ListView entitiesListView = new ListView();
        private readonly ListViewColumnSorter columnSorter = new ListViewColumnSorter();
        private readonly Button okButton = new Button();
        private readonly Button cancelButton = new Button();

        protected BaseExposeDialog()
        {
            ClientSize = new Size(520, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            // Rows fall at y 12, 40 and 68, the contract row at 96, and the checkbox at 124. The
            // list starts at 154 with height 340 - 154 = 186, ending above Find Similar at 352.
            int y = 12;
            AddRow("Name", nameComboBox, ref y);
            AddRow("Display Name", displayNameTextBox, ref y);
            AddRow("Description", descriptionTextBox, ref y);
            contractLabel.Text = "Contract";
            contractLabel.SetBounds(12, y + 3, 100, 20);
            contractComboBox.SetBounds(120, y, 388, 21);
            contractComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            contractLabel.Visible = false;
            contractComboBox.Visible = false;
            Controls.Add(contractLabel);
            Controls.Add(contractComboBox);
            // Space is kept for the contract row even while it is hidden, so showing it does not
            // move the other controls.
            y += 28;

            exposeToTemplateRootCheckBox.Text = "Expose to template root";
            exposeToTemplateRootCheckBox.SetBounds(120, y, 250, 22);
            Controls.Add(exposeToTemplateRootCheckBox);
            y += 30;

            entitiesListView.SetBounds(12, y, 496, 340 - y);
            entitiesListView.View = System.Windows.Forms.View.Details;
            entitiesListView.CheckBoxes = true;
            entitiesListView.FullRowSelect = true;
            // The first, blank column holds the item checkbox.
            entitiesListView.Columns.Add("", 24);
            entitiesListView.Columns.Add("Entity", 120);
            entitiesListView.Columns.Add("Path", 200);
            entitiesListView.Columns.Add("State", 148);
            entitiesListView.ListViewItemSorter = columnSorter;
            entitiesListView.ColumnClick += entitiesListView_ColumnClick;
            // Checking a row does not recheck constraints; it only updates OK.
            entitiesListView.ItemChecked += (sender, e) => UpdateOkButton();
            Controls.Add(entitiesListView);

            findSimilarButton.Text = "Find Similar";
            findSimilarButton.SetBounds(12, 352, 100, 25);
            findSimilarButton.Click += findSimilarButton_Click;
            okButton.Text = "OK";
            okButton.SetBounds(352, 384, 75, 25);
            // okButton has no DialogResult, so the form closes only when okButton_Click reaches
            // PerformExpose and sets OK itself.
            okButton.Click += okButton_Click;
            cancelButton.Text = "Cancel";
            cancelButton.SetBounds(433, 384, 75, 25);
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(findSimilarButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // The state of every entity can depend on the name and the template-root choice, so
            // either change rechecks the whole list.
            nameComboBox.TextChanged += (sender, e) => UpdateStates();
            exposeToTemplateRootCheckBox.CheckedChanged += (sender, e) => UpdateStates();
        }

        /// <summary>
        /// Checks whether the expose, as the dialog stands, is allowed for the entity.
        /// </summary>
        protected abstract ConstraintResult CheckOperationAllowed(Entity entity);

        /// <summary>
        /// Exposes for all the given (checked) entities.
        /// </summary>
        protected abstract void PerformExpose(IEnumerable<Entity> targetEntities);

        /// <summary>
        /// Entities the expose could also apply to; none unless a dialog finds them.
        /// </summary>
        protected virtual IEnumerable<Entity> FindSimilarEntities(IEnumerable<Entity> selectedEntities)
        {
            // With this default, Find Similar adds nothing.
            return Enumerable.Empty<Entity>();
        }

        /// <summary>
        /// Adds the entities not yet listed, checked or not, and updates their constraint state.
        /// </summary>
        protected void AddAffectedEntities(IEnumerable<Entity> entities, bool isChecked)
        {
            foreach (Entity entity in entities)
            {
                // ListedEntities is read again on each pass, so an entity given twice in the same
                // call is also added only once.
                if (ListedEntities.Contains(entity))
                {
                    continue;
                }
                // The subitems are the blank check column, the name, the path, and the state,
                // which UpdateStates fills.
                var item = new ListViewItem(new[] { "", entity.Name, entity.Path, "" }) { Checked = isChecked, Tag = entity };
                entitiesListView.Items.Add(item);
            }
            // All rows are rechecked, not just the new ones.
            UpdateStates();
        }

        private IEnumerable<Entity> ListedEntities
        {
            // The query is lazy: each enumeration reads the items as they are at that moment.
            get { return entitiesListView.Items.Cast<ListViewItem>().Select(item => (Entity)item.Tag); }
        }

        private IEnumerable<Entity> CheckedEntities
        {
            get { return entitiesListView.CheckedItems.Cast<ListViewItem>().Select(item => (Entity)item.Tag); }
        }

        private void AddRow(string label, Control control, ref int y)
        {
            var rowLabel = new Label { Text = label };
            rowLabel.SetBounds(12, y + 3, 100, 20);
            control.SetBounds(120, y, 388, 21);
            Controls.Add(rowLabel);
            Controls.Add(control);
            y += 28;
        }

        private void UpdateStates()
        {
            foreach (ListViewItem item in entitiesListView.Items)
            {
                ConstraintResult result = CheckOperationAllowed((Entity)item.Tag);
                // Unchecked rows also show their state, with disallowed ones drawn in red.
                item.SubItems[3].Text = result.IsAllowed ? "OK" : result.ErrorText;
                item.ForeColor = result.IsAllowed ? SystemColors.WindowText : Color.Red;
            }
            UpdateOkButton();
        }

        private void UpdateOkButton()
        {
            // Allowed states are not required here. With a name and one checked row, OK is enabled
            // even if that row is red, and okButton_Click rejects it.
            okButton.Enabled = nameComboBox.Text.Length > 0 && entitiesListView.CheckedItems.Count > 0;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // A snapshot, so the entities checked are exactly those passed to PerformExpose.
            List<Entity> targetEntities = CheckedEntities.ToList();
            foreach (Entity entity in targetEntities)
            {
                ConstraintResult result = CheckOperationAllowed(entity);
                if (!result.IsAllowed)
                {
                    // Nothing is exposed and the dialog stays open.
                    Dialog.ShowError(this, result.ErrorText);
                    return;
                }
            }
            PerformExpose(targetEntities);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void findSimilarButton_Click(object sender, EventArgs e)
        {
            // All listed entities are passed, checked or not, and the results are added unchecked.
            // Both ToList calls materialize before any item is added, so no lazy query runs while
            // the list view changes.
            AddAffectedEntities(FindSimilarEntities(ListedEntities.ToList()).ToList(), false);
        }

        private void entitiesListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column again flips the order; another column starts ascending.
            // For example, clicking State twice sorts ascending, then descending.
            if (e.Column == columnSorter.SortColumn)
            {
                columnSorter.Order = columnSorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                columnSorter.SortColumn = e.Column;
                columnSorter.Order = SortOrder.Ascending;
            }
            entitiesListView.Sort();
        }
    }
}
