/*
 * A WinForms control that shows the model's animation graph as a tree and bolds the entries whose
 * model node is activated. The owner calls OnModelChanged to rebuild the tree from
 * Model.AnimationGraph, and OnActivityChanged to refresh only the fonts; both do nothing once the
 * control is disposed. Two toolbar toggles filter which model nodes are built, and each click
 * rebuilds the tree. Every tree node keeps its model node in Tag, which the highlight pass reads
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Editor.AnimationDebugger.Forms;
using RENNOTIX.Editor.AnimationDebugger.Model;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
    public class StateHierarchyView : UserControl
    {
        private IContainer components;
        private ToolStrip toolStrip1;
        private FlickerFreeTreeView treeView;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;

        /// <summary>
        /// Regular and bold copies of the tree font, owned and disposed by this control; the
        /// highlight pass compares node fonts to these by reference.
        /// </summary>
        internal Font ClearFont { get; set; }
        internal Font HighlightFont { get; set; }
        internal AnimationDebuggerModel Model { get; set; }

        public StateHierarchyView()
        {
            InitializeComponent();

            // Built after InitializeComponent so they derive from the tree font the designer set.
            ClearFont = new Font(treeView.Font, FontStyle.Regular);
            HighlightFont = new Font(treeView.Font, FontStyle.Bold);
            // With OwnerDrawText, treeView_DrawNode paints every label, so each node's own
            // NodeFont is used.
            treeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
            treeView.DrawNode += treeView_DrawNode;
            
            Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearFont.Dispose();
                ClearFont = null;
                HighlightFont.Dispose();
                HighlightFont = null;

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StateHierarchyView));
            this.toolStrip1 = new ToolStrip();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.treeView = new FlickerFreeTreeView();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripButton1,
                this.toolStripButton2});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(292, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Font = new Font("Segoe UI", 9F);
            this.toolStripButton1.ForeColor = Color.Gray;
            this.toolStripButton1.Image = (Image)resources.GetObject("toolStripButton1.Image");
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new Size(69, 22);
            this.toolStripButton1.Text = "Transitions";
            this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Checked = true;
            this.toolStripButton2.CheckState = CheckState.Checked;
            this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton2.ForeColor = Color.Gray;
            this.toolStripButton2.Image = (Image)resources.GetObject("toolStripButton2.Image");
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new Size(65, 22);
            this.toolStripButton2.Text = "State Only";
            this.toolStripButton2.Click += new EventHandler(this.toolStripButton2_Click);
            // 
            // treeView
            // 
            this.treeView.Dock = DockStyle.Fill;
            this.treeView.Location = new Point(0, 25);
            this.treeView.Name = "treeView";
            this.treeView.PathSeparator = "/";
            this.treeView.Size = new Size(292, 447);
            this.treeView.TabIndex = 0;
            // 
            // StateHierarchyView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.toolStrip1);
            this.Name = "StateHierarchyView";
            this.Size = new Size(292, 472);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public void OnModelChanged(EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            PopulateTreeView();
        }

        public void OnActivityChanged()
        {
            if (IsDisposed)
            {
                return;
            }

            // A hidden view is not re-highlighted here; the next rebuild applies the current
            // activity, since PopulateTreeView runs the highlight pass.
            if (Visible)
            {
                UpdateView();
            }
        }

        #region Events

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            toolStripButton1.Checked = !toolStripButton1.Checked;
            toolStripButton1.ForeColor = toolStripButton1.Checked ? Color.Black : Color.Gray;
            PopulateTreeView();
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            toolStripButton2.Checked = !toolStripButton2.Checked;
            toolStripButton2.ForeColor = toolStripButton2.Checked ? Color.Black : Color.Gray;
            PopulateTreeView();
        }

        private void treeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Nothing is painted while the tree reports it is updating.
            if (treeView.Updating)
                return;

            var font = e.Node.NodeFont ?? ((TreeView)sender).Font;
            var size = e.Graphics.MeasureString(e.Node.Text, font);
            // Centers the text vertically, for example a bounds height of 18 and a text height of
            // 13 give (18 - 13) / 2 = 2.5, truncated to 2.
            var hdiff = (int)((e.Bounds.Height - size.Height) / 2);
            var dest = new Rectangle(new Point(e.Bounds.Left, e.Bounds.Top + hdiff), Size.Ceiling(size));
            
            e.Graphics.DrawString(e.Node.Text, font, Brushes.Black, dest);
        }

        #endregion

        private void Clear()
        {
            treeView.Nodes.Clear();
        }

        private void SetViewEnabled(bool enabled)
        {
            treeView.Enabled = enabled;
        }

        private void UpdateView()
        {
            if (Model == null)
                return;

            TreeViewHighlightActivity(treeView.Nodes);
        }

        /// <summary>
        /// Walks every level depth-first; entries whose Tag is not a Node keep their font but their
        /// children are still visited.
        /// </summary>
        private void TreeViewHighlightActivity(TreeNodeCollection treeNodeCollection)
        {
            foreach (TreeNode treeNode in treeNodeCollection)
            {
                var node = treeNode.Tag as Node;
                if (node != null)
                {
                    if (node.Activated)
                    {
                        // A font is only assigned when it differs, so unchanged nodes are not
                        // touched.
                        if (treeNode.NodeFont != HighlightFont)
                        {
                            treeNode.NodeFont = HighlightFont;
                        }
                    }
                    else if (treeNode.NodeFont != ClearFont)
                    {
                        treeNode.NodeFont = ClearFont;
                    }
                }

                TreeViewHighlightActivity(treeNode.Nodes);
            }
        }

        private void PopulateTreeView()
        {
            // Without a graph the tree is only disabled, so any earlier nodes stay listed.
            if (Model == null || Model.AnimationGraph == null)
            {
                treeView.Enabled = false;
                return;
            }

            treeView.Enabled = true;
            treeView.Nodes.Clear();
            treeView.BeginUpdate();
            PopulateTreeViewRecursive(treeView.Nodes, Model.AnimationGraph);
            // Only top-level entries are expanded; deeper levels start collapsed.
            foreach (TreeNode treeViewNode in treeView.Nodes)
            {
                treeViewNode.Expand();
            }
            TreeViewHighlightActivity(treeView.Nodes);
            treeView.EndUpdate();
            treeView.Invalidate();
        }

        /// <summary>
        /// Takes IList so both treeView.Nodes and a TreeNode's Nodes collection can be passed.
        /// </summary>
        private void PopulateTreeViewRecursive(IList treeNodeCollection, Node modelParent)
        {
            foreach (Node modelNode in modelParent.ChildNodes)
            {

                // Transitions are hidden unless the Transitions toggle is checked, and while State
                // Only is checked every node that is not a blend tree or state machine is hidden
                // too, transitions included.
                var hidden = !toolStripButton1.Checked && modelNode as TransitionNode != null;
                hidden |= toolStripButton2.Checked && (!(modelNode is BlendTreeNode) && modelNode as StateMachineNode == null);

                // A hidden node's whole subtree is skipped, so its descendants never appear even
                // if they would pass the filter.
                if (!hidden)
                {
                    TreeNode treeNode = new TreeNode(modelNode.Name);
                    treeNode.Tag = modelNode;
                    treeNode.Name = modelNode.Name;
                    // Children are built before the node is added to its parent collection.
                    PopulateTreeViewRecursive(treeNode.Nodes, modelNode);
                    treeNodeCollection.Add(treeNode);
                }
            }
        }
    }
}
