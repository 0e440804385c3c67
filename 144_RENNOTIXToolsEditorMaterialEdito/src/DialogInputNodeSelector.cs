/*
 * Lists node template names in a drop-down; choosing a different entry closes the dialog with OK,
 * and the caller then reads the chosen name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Tools.MaterialEditorModel;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
    public partial class DialogInputNodeSelector : Form
    {
        public DialogInputNodeSelector(List<NodeTemplate> templates)
        {
            InitializeComponent();

            foreach (NodeTemplate n in templates)
                comboBoxInputNodes.Items.Add(n.Name);

            // Hooking the handler only after this preselection keeps the first item from closing
            // the dialog at once; an empty template list makes index 0 throw.
            comboBoxInputNodes.SelectedIndex = 0;
            comboBoxInputNodes.SelectedIndexChanged += comboBoxInputNodes_SelectedIndexChanged;

        }

        public string GetInputNodeSelected()
        {
            // Returns the name text, not the template itself.
            return comboBoxInputNodes.SelectedItem.ToString();
        }

        void comboBoxInputNodes_SelectedIndexChanged(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
