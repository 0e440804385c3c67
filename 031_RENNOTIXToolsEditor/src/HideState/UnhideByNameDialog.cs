/*
 * Shows a multi-select tree of the hidden entities under the document's scene entity, together
 * with the visible ancestors needed to reach them, sorted by name. Only nodes for hidden entities
 * carry the Entity in their Tag, so ancestor nodes shown for context never enable the Unhide
 * button. The chosen entities are exposed through SelectedEntities and SelectedEntitiesRecursive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Tools.Editor.HideState
{
	public class UnhideByNameDialog : Form
	{
		private class NodeTextComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				Node nodeX = x as Node;
				Node nodeY = y as Node;
				return String.Compare(nodeX.Text, nodeY.Text);
			}
		}

		private EntityDocument document;
		private TreeModel treeModel;

		private IContainer components;
		private TreeViewAdv treeView;
		private Button unhideButton;
		private Button cancelButton;
		private GroupBox groupBox1;

		public UnhideByNameDialog(EntityDocument document)
		{
			InitializeComponent();
			this.document = document;
			treeModel = new TreeModel();
			treeView.NodeControls.Add(new UnhideTreeNodeControl());
			treeView.SelectionChanged += OnSelectionChanged;
			BuildTree();
		}

		public IEnumerable<Entity> SelectedEntities
		{
			get
			{
				foreach (var node in treeView.SelectedNodes)
				{
					var entity = GetEntityFromNode(node);
					if (entity != null)
						yield return entity;
				}
			}
		}

		/// <summary>
		/// Yields each selected entity's descendants before the entity itself.
		/// </summary>
		public IEnumerable<Entity> SelectedEntitiesRecursive
		{
			get
			{
				foreach (var entity in SelectedEntities)
				{
					foreach (var child in entity.ChildrenRecursive)
						yield return child;
					yield return entity;
				}
			}
		}

		private void BuildTree()
		{
			AddHiddenEntitiesRecursively(document.SceneEntity, treeModel.Nodes);
			// The sorted wrapper orders siblings by node text, while the underlying treeModel
			// keeps insertion order.
			var model = new SortedTreeModel(treeModel);
			model.Comparer = new NodeTextComparer();
			treeView.Model = model;
			if (treeModel.Nodes.Count > 0)
				treeView.ExpandAll();
		}

		/// <summary>
		/// Returns true when the entity or any descendant is hidden; the node is built first but
		/// attached to nodes only then. For a visible root whose child has a hidden grandchild, the
		/// grandchild is added under the child node, the child returns true, and so both the child
		/// and the root get attached.
		/// </summary>
		private bool AddHiddenEntitiesRecursively(Entity entity, Collection<Node> nodes)
		{
			var node = CreateEntityNode(entity);

			if (entity.IsHidden)
			{
				nodes.Add(node);
				// Children of a hidden entity are still recursed, but a visible child only appears
				// if it leads to something hidden.
				foreach (var child in entity.Children)
					AddHiddenEntitiesRecursively(child, node.Nodes);
				return true;
			}

			bool childIsHidden = false;
			foreach (var child in entity.Children)
			{
				if (AddHiddenEntitiesRecursively(child, node.Nodes))
					childIsHidden = true;
			}
			if (childIsHidden)
			{
				nodes.Add(node);
				return true;
			}
			return false;
		}

		private Node CreateEntityNode(Entity entity)
		{
			return new Node(entity.Name)
			{
				Tag = (entity.IsHidden ? entity : null),
			};
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			if (treeView.SelectedNodes.Count == 0)
			{
				unhideButton.Enabled = false;
				return;
			}

			bool allHidden = true;
			foreach (var node in treeView.SelectedNodes)
			{
				var entity = GetEntityFromNode(node);
				// Any selected ancestor-only node has a null entity, which disables the button for
				// the whole selection.
				allHidden &= entity != null && entity.IsHidden;
			}
			unhideButton.Enabled = allHidden;
		}

		private static Entity GetEntityFromNode(TreeNodeAdv node)
		{
			// The view node's Tag holds the model Node, whose own Tag holds the entity.
			return ((Node)node.Tag).Tag as Entity;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.treeView = new TreeViewAdv();
			this.unhideButton = new Button();
			this.cancelButton = new Button();
			this.groupBox1 = new GroupBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.treeView.BackColor = SystemColors.Window;
			this.treeView.DefaultToolTipProvider = null;
			this.treeView.DragDropMarkColor = Color.Black;
			this.treeView.LineColor = SystemColors.ControlDark;
			this.treeView.Location = new Point(6, 19);
			this.treeView.Model = null;
			this.treeView.Name = "treeView";
			this.treeView.SelectedNode = null;
			this.treeView.SelectionMode = TreeSelectionMode.Multi;
			this.treeView.Size = new Size(229, 268);
			this.treeView.TabIndex = 0;
			// 
			// unhideButton
			// 
			this.unhideButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.unhideButton.DialogResult = DialogResult.OK;
			this.unhideButton.Enabled = false;
			this.unhideButton.Location = new Point(97, 311);
			this.unhideButton.Name = "unhideButton";
			this.unhideButton.Size = new Size(75, 23);
			this.unhideButton.TabIndex = 1;
			this.unhideButton.Text = "&Unhide";
			this.unhideButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(178, 311);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox1.Controls.Add(this.treeView);
			this.groupBox1.Location = new Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(241, 293);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Select items to unhide";
			// 
			// UnhideByNameDialog
			// 
			this.AcceptButton = this.unhideButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(265, 346);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.unhideButton);
			this.Name = "UnhideByNameDialog";
			this.ShowInTaskbar = false;
			this.Text = "Unhide By Name";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
