using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace ResourceGraphInfoViewer
{
    /// <summary>
    /// The main window: the resource tree (roots, expanded through their references) and the
    /// resource type totals, side by side. Program.resourceInfoMap must be loaded first.
    /// </summary>
    public partial class Form1 : Form
    {
        public Form1()
        {
            Text = "Resource Graph Info Viewer";
            Width = 1000;
            Height = 700;

            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(CreateTree(new ResourceTreeModel(),
                new[] { "Resource", "Size", "Pack time" }, new[] { "Text", "Size", "Time" }, new[] { 400, 80, 80 }));
            split.Panel2.Controls.Add(CreateTree(new ResourceTypeTreeModel(),
                new[] { "Type", "Count", "Size", "Failed" }, new[] { "Type", "Count", "Size", "Failed" }, new[] { 150, 60, 80, 60 }));
            Controls.Add(split);
            // Set once the split fills the window; before, its default width cuts it down and the
            // totals pane gets too narrow for its columns.
            split.SplitterDistance = 600;
        }

        /// <summary>
        /// A tree view with one column a node property, shown by a text control bound to it.
        /// </summary>
        static TreeViewAdv CreateTree(ITreeModel model, string[] headers, string[] properties, int[] widths)
        {
            var tree = new TreeViewAdv { Dock = DockStyle.Fill, UseColumns = true, FullRowSelect = true, LoadOnDemand = true };
            for (int i = 0; i < headers.Length; i++)
            {
                var column = new TreeColumn(headers[i], widths[i]);
                tree.Columns.Add(column);
                tree.NodeControls.Add(new NodeTextBox { DataPropertyName = properties[i], ParentColumn = column, EditEnabled = false });
            }
            tree.Model = model;
            return tree;
        }
    }
}
