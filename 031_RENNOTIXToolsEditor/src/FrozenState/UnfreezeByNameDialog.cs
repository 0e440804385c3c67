/*
 * Shows a dialog that lists the document's frozen entities as a sorted, fully expanded tree and
 * exposes the ones the user selects. The constructor builds the tree down from the scene entity,
 * keeping only branches that lead to frozen entities. A model node's Tag holds its entity only
 * when that entity is frozen. Selection changes enable Unfreeze only when every selected node
 * carries a frozen entity.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Tools.Editor.FrozenState
{
    public class UnfreezeByNameDialog : Form
    {
        private IContainer components;
        private TreeViewAdv treeView;
        private Button unfreezeButton;
        private Button cancelButton;
        private GroupBox groupBox1;
        private EntityDocument document;
        private TreeModel treeModel;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.treeView = new TreeViewAdv();
            this.unfreezeButton = new Button();
            this.cancelButton = new Button();
            this.groupBox1 = new GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.Anchor = ( ( AnchorStyles )( ( ( ( AnchorStyles.Top | AnchorStyles.Bottom ) | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.treeView.BackColor = SystemColors.Window;
            this.treeView.DefaultToolTipProvider = null;
            this.treeView.DragDropMarkColor = Color.Black;
            this.treeView.LineColor = SystemColors.ControlDark;
            this.treeView.Location = new Point( 6, 19 );
            this.treeView.Model = null;
            this.treeView.Name = "treeView";
            this.treeView.SelectedNode = null;
            this.treeView.SelectionMode = TreeSelectionMode.Multi;
            this.treeView.Size = new Size( 229, 268 );
            this.treeView.TabIndex = 0;
            // 
            // unfreezeButton
            // 
            this.unfreezeButton.Anchor = ( ( AnchorStyles )( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.unfreezeButton.DialogResult = DialogResult.OK;
            this.unfreezeButton.Enabled = false;
            this.unfreezeButton.Location = new Point( 97, 311 );
            this.unfreezeButton.Name = "unfreezeButton";
            this.unfreezeButton.Size = new Size( 75, 23 );
            this.unfreezeButton.TabIndex = 1;
            this.unfreezeButton.Text = "&Unfreeze";
            this.unfreezeButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ( ( AnchorStyles )( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point( 178, 311 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size( 75, 23 );
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ( ( AnchorStyles )( ( ( ( AnchorStyles.Top | AnchorStyles.Bottom ) | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.groupBox1.Controls.Add( this.treeView );
            this.groupBox1.Location = new Point( 12, 12 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size( 241, 293 );
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select items to unfreeze";
            // 
            // UnfreezeByNameDialog
            // 
            this.AcceptButton = this.unfreezeButton;
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size( 265, 346 );
            this.Controls.Add( this.groupBox1 );
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.unfreezeButton );
            this.Name = "UnfreezeByNameDialog";
            this.ShowInTaskbar = false;
            this.Text = "Unfreeze By Name";
            this.groupBox1.ResumeLayout( false );
            this.ResumeLayout( false );
        }

        public UnfreezeByNameDialog( EntityDocument document )
        {
            InitializeComponent();

            this.document = document;
            this.treeModel = new TreeModel();
            // The node control is added before BuildTree assigns the model.
            this.treeView.NodeControls.Add( new UnfreezeTreeNodeControl() );

            this.treeView.SelectionChanged += OnSelectionChanged;

            BuildTree();
        }

        public IEnumerable<Entity> SelectedEntities
        {
            get
            {
                foreach ( TreeNodeAdv node in treeView.SelectedNodes )
                {
                    var entity = GetEntityFromNode( node );
                    if ( entity != null )
                        yield return entity;
                }
            }
        }

        /// <summary>
        /// Each selected entity's recursive children come before the entity itself. If an entity
        /// and its ancestor are both selected, that entity is yielded twice.
        /// </summary>
        public IEnumerable<Entity> SelectedEntitiesRecursive
        {
            get
            {
                foreach ( var entity in SelectedEntities )
                {
                    foreach ( var child in entity.ChildrenRecursive )
                        yield return child;

                    yield return entity;
                }
            }
        }

        private void BuildTree()
        {
            AddFrozenEntitiesRecursively( document.SceneEntity, treeModel.Nodes );

            // The sorted wrapper orders display by node text, while treeModel keeps the order the
            // nodes were inserted.
            var model = new SortedTreeModel( treeModel );
            model.Comparer = new NodeTextComparer();
            treeView.Model = model;

            if ( treeModel.Nodes.Count > 0 )
                treeView.ExpandAll();
        }

        private void AddFrozenEntitiesRecursively( Entity entity, Collection<Node> nodes )
        {
            var hasFrozenChildrenEntity = entity;

            // Entities that fail this test are skipped with their whole subtree. For example,
            // Scene > Group (not frozen, HasFrozenChildren) > Mesh (frozen) yields three nodes.
            if ( entity is RENNOTIX.Tools.Editor.Model.Scene || entity.FrozenState || ( hasFrozenChildrenEntity != null && hasFrozenChildrenEntity.HasFrozenChildren ) )
            {
                var newNode = CreateEntityNode( entity );
                nodes.Add( newNode );

                foreach ( var child in entity.Children )
                {
                    AddFrozenEntitiesRecursively( child, newNode.Nodes );
                }
            }
        }

        private Node CreateEntityNode( Entity entity )
        {
            // Connecting nodes that are not frozen get a null Tag, so they never appear in
            // SelectedEntities.
            return new Node( entity.Name ) { Tag = ( entity.FrozenState ) ? entity : null };
        }

        private void OnSelectionChanged( object sender, EventArgs e )
        {
            // An empty selection disables Unfreeze.
            if ( treeView.SelectedNodes.Count == 0 )
            {
                unfreezeButton.Enabled = false;
                return;
            }

            bool canUnfreeze = true;

            foreach ( var node in treeView.SelectedNodes )
            {
                var entity = GetEntityFromNode( node );
                // One non-frozen connecting node in the selection disables the button.
                canUnfreeze &= ( entity != null && entity.FrozenState );
            }

            unfreezeButton.Enabled = canUnfreeze;
        }

        private static Entity GetEntityFromNode( TreeNodeAdv node )
        {
            // The TreeNodeAdv Tag is the model Node, whose own Tag is the entity or null.
            return ( ( Node )node.Tag ).Tag as Entity;
        }

        class NodeTextComparer : IComparer
        {
            public int Compare( object x, object y )
            {
                var nx = x as Node;
                var ny = y as Node;
                // Uses the culture-sensitive String.Compare on display names.
                return String.Compare( nx.Text, ny.Text );
            }
        }
    }
}
