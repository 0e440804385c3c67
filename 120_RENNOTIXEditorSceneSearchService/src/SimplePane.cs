/*
 * Shows a SimpleEntitySearchLogic as a radio choice between one search-anywhere term and four
 * field terms, and copies values in both directions. Any edit copies every control into the logic
 * through FieldsChanged. LogicUpdated copies the logic back into the controls, and the updating
 * flag mutes the change events this raises. UpdateEnabled then enables only the boxes of the
 * chosen mode.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.SceneSearchEngine;

namespace RENNOTIX.Editor.SceneSearchService
{
    /// <summary>
    /// The simple search pane: either one term searched anywhere, or terms for the entity name,
    /// type, a property name and a property value. The fields edit a SimpleEntitySearchLogic.
    /// </summary>
    public class SimplePane : UserControl, ISearchWindowPane
    {
        private readonly SimpleEntitySearchLogic logic = new SimpleEntitySearchLogic();
        private readonly RadioButton anywhereRadio;
        private readonly RadioButton fieldsRadio;
        private readonly TextBox anywhereBox;
        private readonly TextBox entityNameBox;
        private readonly TextBox entityTypeBox;
        private readonly TextBox propertyNameBox;
        private readonly TextBox propertyValueBox;
        private bool updating;

        public SimplePane()
        {
            // The table has two columns: each label is sized to its text and each box fills the
            // rest. AddRow adds a label and then a box, so each call fills one row.
            var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            anywhereRadio = new RadioButton { Text = "Anywhere", AutoSize = true };
            fieldsRadio = new RadioButton { Text = "In fields", AutoSize = true };
            anywhereBox = AddRow(table, anywhereRadio);
            table.Controls.Add(fieldsRadio);
            // The second radio takes a whole row, between the anywhere row and the field rows.
            table.SetColumnSpan(fieldsRadio, 2);
            entityNameBox = AddRow(table, new Label { Text = "Entity name", AutoSize = true });
            entityTypeBox = AddRow(table, new Label { Text = "Entity type", AutoSize = true });
            propertyNameBox = AddRow(table, new Label { Text = "Has property with name", AutoSize = true });
            propertyValueBox = AddRow(table, new Label { Text = "Has property with value", AutoSize = true });
            Controls.Add(table);

            // Only the anywhere radio is wired: both radios share a parent, so checking either one
            // changes anywhereRadio.Checked and raises this event.
            anywhereRadio.CheckedChanged += FieldsChanged;
            Tag = new HelpTopic("Simple search");

            // Starts from cleared logic and shows it, which also sets the initial radio and
            // enabled state.
            logic.Clear();
            LogicUpdated();
        }

        private TextBox AddRow(TableLayoutPanel table, Control label)
        {
            var box = new TextBox { Dock = DockStyle.Fill };
            box.TextChanged += FieldsChanged;
            table.Controls.Add(label);
            table.Controls.Add(box);
            return box;
        }

        private void FieldsChanged(object sender, EventArgs e)
        {
            // The flag is set during LogicUpdated. Without it, the first event raised there would
            // copy the still-old boxes over logic values not yet shown.
            if (updating) return;

            // Copies every field, not just the sender, so the logic always matches the whole form.
            logic.SearchAnyWhere = anywhereRadio.Checked;
            logic.AnyWhere = anywhereBox.Text;
            logic.EntityName = entityNameBox.Text;
            logic.EntityType = entityTypeBox.Text;
            logic.HasPropertyNamed = propertyNameBox.Text;
            logic.HasPropertyWithValue = propertyValueBox.Text;
            UpdateEnabled();
        }

        private void UpdateEnabled()
        {
            anywhereBox.Enabled = anywhereRadio.Checked;
            entityNameBox.Enabled = entityTypeBox.Enabled = propertyNameBox.Enabled = propertyValueBox.Enabled = !anywhereRadio.Checked;
        }

        public string PaneName
        {
            get { return "Simple"; }
        }

        public void Clear()
        {
            logic.Clear();
            LogicUpdated();
        }

        public IEntitySearchLogic SearchLogic
        {
            get { return logic; }
        }

        /// <summary>
        /// Copies the logic into the controls, showing null values as empty boxes.
        /// </summary>
        public void LogicUpdated()
        {
            updating = true;
            try
            {
                anywhereRadio.Checked = logic.SearchAnyWhere;
                fieldsRadio.Checked = !logic.SearchAnyWhere;
                anywhereBox.Text = logic.AnyWhere ?? "";
                entityNameBox.Text = logic.EntityName ?? "";
                entityTypeBox.Text = logic.EntityType ?? "";
                propertyNameBox.Text = logic.HasPropertyNamed ?? "";
                propertyValueBox.Text = logic.HasPropertyWithValue ?? "";
            }
            finally
            {
                // Cleared in finally, so an exception in a setter cannot leave the pane ignoring
                // edits.
                updating = false;
            }
            // Needed here because FieldsChanged, which normally calls it, returned early while the
            // flag was set.
            UpdateEnabled();
        }
    }
}
