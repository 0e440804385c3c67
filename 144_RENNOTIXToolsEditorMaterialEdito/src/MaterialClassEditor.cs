/*
 * Edits a material as two linked node graphs, one for the vertex shader and one for the pixel
 * shader, inside a docking window. The constructor builds one GraphBinder and two ShaderTab
 * objects that share it, binds the two graphs together, and places them in a tab control below the
 * toolbar. It then asks the binder for a new document and hands the editor, binder and both
 * property grids to ShaderEditorActions. Toolbar buttons and shortcut keys all run named actions
 * from ShaderEditorActions.Actions. OpenDocument loads a MaterialDocument and gives it to the
 * binder, and WriteDocumentToDisk serializes it into a project resource after a source-control
 * checkout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using RENNOTIX.ToolsBase.Controls;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Base;

using Node = Aga.Controls.Tree.Node;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using System.Runtime.Serialization;


namespace RENNOTIX.Tools.Editor.MaterialEditor
{        
    public partial class MaterialClassEditor : RENNOTIX.ToolsBase.Docking.DockWindow,
        RENNOTIX.ToolsBase.Controls.IKeyboardShortcutScope
    {
        /// <summary>
        /// One serializer for all instances, built once per type; only WriteDocumentToDisk uses it,
        /// while loading goes through MaterialDocument.Load.
        /// </summary>
        static readonly XmlSerializer materialDocumentSerializer = new XmlSerializer(typeof(MaterialDocument));
        /// <summary>
        /// The single binder shared by both shader tabs, their property grids and
        /// ShaderEditorActions; OnClosed reads its Document to decide whether to offer a save.
        /// </summary>
        GraphBinder graphBinder;

        /// <summary>
        /// Set by the constructor from graphBinder.NewDocument and replaced by OpenDocument only
        /// when a load succeeds; OnClosed saves this object.
        /// </summary>
        public MaterialEditorModel.MaterialDocument Document { get; set; }

        /// <summary>
        /// Sized to the number of ShaderType names and indexed by the cast enum value, which relies
        /// on the values running from zero; the constructor fills only the vertex and pixel slots.
        /// </summary>
        ShaderTab[] shaderTabs = new ShaderTab[Enum.GetNames(typeof(MaterialEditorModel.ShaderType)).Length];

        public MaterialClassEditor()
        {
            // Must run first: the tab layout below reads actionToolStrip.Height, and the copy and
            // cut handlers are attached to buttons this call creates.
            InitializeComponent();

            #region Load VS/PS
            graphBinder = new GraphBinder();
         
            // Both tabs take the same binder and this editor; each builds its own graph, property
            // grid and template tree, and subscribes its grid to the binder's delete event for its
            // shader type.
            var shaderTabVS = new ShaderTab(MaterialEditorModel.ShaderType.VertexShader, graphBinder, this); 
            var shaderTabPS = new ShaderTab(MaterialEditorModel.ShaderType.PixelShader, graphBinder, this);

            // The binder gets the vertex graph first and the pixel graph second.
            graphBinder.Bind(shaderTabVS.Graph, shaderTabPS.Graph);
            shaderTabs[(int)MaterialEditorModel.ShaderType.VertexShader] = shaderTabVS;
            shaderTabs[(int)MaterialEditorModel.ShaderType.PixelShader] = shaderTabPS;

            var tabControl = new TabControl();
            tabControl.TabPages.Add(shaderTabVS.TabPage);
            tabControl.TabPages.Add(shaderTabPS.TabPage);
            tabControl.Name = "TabControlMain";
            Controls.Add(tabControl);
            // Fills the area under the toolbar: with the designer sizes of 1131x731 and a 25-pixel
            // strip, the tab control is 1131x706 at (0, 25). Anchoring all four sides keeps that
            // layout as the window resizes.
            tabControl.Height = (Height - this.actionToolStrip.Height);
            tabControl.Width = Width;
            tabControl.Location = new System.Drawing.Point(0, this.actionToolStrip.Height);
            tabControl.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Left) 
                | AnchorStyles.Right);
            // The pixel shader tab is the one shown when the editor opens.
            tabControl.SelectTab(shaderTabPS.TabPage);

            #endregion

            // The editor starts with a document created by the binder, before any file is opened.
            Document = graphBinder.NewDocument();
       
            // Copy and cut get their handlers here because the designer code gives these two
            // buttons no Click handler.
            copyToolStripButton.Click += new EventHandler(toolStripButtonCopy_Click);
            cutToolStripButton.Click += new EventHandler(cutToolStripButton_Click);

			// Called last, once both property grids exist; every toolbar handler and
			// HandleShortcutKey goes through ShaderEditorActions.Actions.
			ShaderEditorActions.Initialize(this, graphBinder, shaderTabVS.PropertyGrid, shaderTabPS.PropertyGrid);
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
                // Each tab is unhooked by array slot, so this relies on (int)ShaderType.VertexShader being 0
                // and (int)ShaderType.PixelShader being 1, matching the slots filled in the constructor.
                // These lines only run when components is non-null.
                graphBinder.GraphNodeVSDeleted -= shaderTabs[0].PropertyGrid.GraphNodeDeleted;
                graphBinder.GraphNodePSDeleted -= shaderTabs[1].PropertyGrid.GraphNodeDeleted;
				components.Dispose();
			}
			// The base class is disposed whether or not disposing is true.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Passes the key to the shared action list; the result reports whether an action handled
		/// it.
		/// </summary>
		public bool HandleShortcutKey(Keys keys)
		{
            return ShaderEditorActions.Actions.HandleShortcut(keys);
		}

		/// <summary>
		/// The repeat count and previous key state are ignored, so every key-down call is handled
		/// the same way.
		/// </summary>
		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(Keys keys)
		{
			// Key-up is never handled, which matches SupportedEvents reporting key-down only.
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

        /// <summary>
        /// Finds the tab control by the name "TabControlMain" set in the constructor and maps the
        /// selected tab's caption back to a shader type. The captions must match the names
        /// ShaderTab gives its pages; any other caption calls G2Debug.Fail and falls back to
        /// PixelShader.
        /// </summary>
        public MaterialEditorModel.ShaderType GetActivePaneShaderType()
        {
            var tabControl = Controls["TabControlMain"] as TabControl;

            if (tabControl.SelectedTab.Text == "Pixel Shader")
                return MaterialEditorModel.ShaderType.PixelShader;
            else if (tabControl.SelectedTab.Text == "Vertex Shader")
                return MaterialEditorModel.ShaderType.VertexShader;

            G2Debug.Fail("Undefined shader panel");
            return MaterialEditorModel.ShaderType.PixelShader;
        }

        private ShaderTab GetShaderTab(MaterialEditorModel.ShaderType shaderType)
        {
            // Only the VertexShader and PixelShader slots are filled, so any other value gives
            // null.
            return shaderTabs[(int)shaderType];
        }

        private void cutToolStripButton_Click(object sender, EventArgs e)
        {
            // Each toolbar handler looks up its action by name and calls ExecuteOnly on the result
            // directly, so the name string must match an action in the list.
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Cut").ExecuteOnly();
        }

        private void toolStripButtonCopy_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Copy").ExecuteOnly();
        }

        public override void OnClosed(EventArgs e)
        {
            // Unsaved changes trigger a Yes/No prompt. No, or an unmodified document, closes
            // without saving, and base.OnClosed runs in every case.
            if (graphBinder.Document.Modified)
            {
                var result = MessageBox.Show("There are unsaved changes. Do you want to save the file before exiting?", "Warning", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // Document.Save is called before choosing the target. Without a FileID there
                    // is nowhere to write, so the Save As action runs instead of
                    // WriteDocumentToDisk.
                    Document.Save();
                    if (Document.FileID == null)
                        toolStripLabelSaveAs_Click(this, new EventArgs());
                    else
                        WriteDocumentToDisk(Document);
                }
            }
            base.OnClosed(e);
        }

        private void delete_toolStripButton_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Delete").ExecuteOnly();
        }

        private void toolStripButtonRedo_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Redo").ExecuteOnly();
        }

        private void toolStripButtonUndo_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Undo").ExecuteOnly();
        }

        private void newToolStripButton_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.New").ExecuteOnly();
        }

        private void saveToolStripButton_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Save").ExecuteOnly();
        }

        public void WriteDocumentToDisk(MaterialEditorModel.MaterialDocument ObjToSave)
        {
            // The write only goes ahead when the checkout state is CheckedOut; in any other state
            // the method returns without writing, and the message text is passed to the service.
            var sourceControl = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            if (sourceControl.TryEnsureResourceCheckedOut(ObjToSave.FileID, ObjToSave.FileID + " is not checked out. You must do this in order to save your changes.", true) != CheckoutState.CheckedOut)
                return;

            try
            {
                ResourceID fileId = ObjToSave.FileID;
                // Ids whose text begins with "file" are refused with a message, and nothing is
                // written.
                if (fileId.ToString().StartsWith("file"))
                {
                    MessageBox.Show("File is not located within the project.");
                    return;
                }

                // The resource stream takes the whole XML form of the document and is closed after
                // serializing.
                var stream = Singleton<ResourceDatabase>.Instance.CreateResource(fileId);
                materialDocumentSerializer.Serialize(stream, ObjToSave);
                stream.Close();
                // The title becomes the id without "assembly:/": "assembly:/materials/stone.mat"
                // shows as "materials/stone.mat". Unlike OpenDocument, the folder part is kept and
                // no suffix is added.
                this.Text = ObjToSave.FileID.ToString().Replace("assembly:/", "");
            }
            catch (UnauthorizedAccessException)
            {
                // Only UnauthorizedAccessException is caught here; any other exception from the
                // resource database or the serializer goes to the caller.
                MessageBox.Show("File is currently read-only, probably opened by another program, possibly a packer. Please try again later.");
            }
        }

        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Open").ExecuteOnly();
        }

        public void OpenDocument(ResourceID id)
        {
            // The three exception types get the same message and return before the graphs are
            // cleared, so the current document stays in view.
            try
            {
                Document = MaterialEditorModel.MaterialDocument.Load(id);
            }
            catch (SerializationException)
            {
                MessageBox.Show("File is not a valid material file, did you try to load a .mi file?");
                return;
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show("File is not a valid material file, did you try to load a .mi file?");
                return;
            }
            catch (System.Xml.XmlException)
            {
                MessageBox.Show("File is not a valid material file, did you try to load a .mi file?");
                return;
            }

            // Runs only after a load succeeds: the binder is cleared first and then given the new
            // document.
            graphBinder.ClearAll();
            graphBinder.SetDocument(Document);
            // Title example: "assembly:/materials/stone.mat" loses its prefix to become
            // "materials/stone.mat", the last slash is at 9, and the title becomes "stone.mat -
            // Shader Editor". With no slash, LastIndexOf returns -1 and the whole text is kept.
            this.Text = id.ToString().Replace("assembly:/", "");
            int lastSlash = this.Text.LastIndexOf("/");
            this.Text = this.Text.Substring(lastSlash + 1) + " - Shader Editor";
            // Both grids get a null selection, so neither keeps showing a node from the previous
            // document.
            GetShaderTab(MaterialEditorModel.ShaderType.VertexShader).PropertyGrid.SelectionChanged(null);
            GetShaderTab(MaterialEditorModel.ShaderType.PixelShader).PropertyGrid.SelectionChanged(null);
        }

        private void toolStripLabelSaveAs_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.SaveAs").ExecuteOnly();
        }

        private void pasteToolStripButton_Click(object sender, EventArgs e)
        {
            ShaderEditorActions.Actions.FindAction("ShaderEditor.Paste").ExecuteOnly();
        }

        /// <summary>
        /// Builds the UI for one shader type. The outer split puts the property grid on the left;
        /// an inner split holds the graph panel and the node template tree. It exposes the page,
        /// grid and graph to the editor and handles graph selection and dragging from the tree.
        /// </summary>
        class ShaderTab
        {
            GraphBinder graphBinder;
            MaterialClassEditor materialClassEditor;
            public TabPage TabPage { get; set; }
            public NodePropertyGrid PropertyGrid { get; set; }
            public RENNOTIX.Tools.GraphControl.GraphControl Graph { get; set; }

            public ShaderTab(MaterialEditorModel.ShaderType shaderType, GraphBinder graphBinder, MaterialClassEditor materialClassEditor)
            {
                this.graphBinder = graphBinder;
                this.materialClassEditor = materialClassEditor;

                // The caption is what GetActivePaneShaderType compares against; an unknown type
                // calls G2Debug.Fail and leaves the caption empty.
                var tabName = "";
                switch (shaderType)
                {
                    case MaterialEditorModel.ShaderType.VertexShader:
                        tabName = "Vertex Shader";
                        break;
                    case MaterialEditorModel.ShaderType.PixelShader:
                        tabName = "Pixel Shader";
                        break;
                    default:
                        G2Debug.Fail("unknown shader type");
                        break;
                }


                // The "VS" suffix on these locals is used for both shader types.
                var tabPageVS = new TabPage(tabName);    
                var treeViewAdvVS = new Aga.Controls.Tree.TreeViewAdv();
                var nodeTextBoxVS = new Aga.Controls.Tree.NodeControls.NodeTextBox();
                var panelVS = new System.Windows.Forms.Panel();
                var propertyGridNodeVS = new NodePropertyGrid();
                var splitContainer1VS = new System.Windows.Forms.SplitContainer();
                var splitContainer2VS = new System.Windows.Forms.SplitContainer();

                // 
                // nodeTextBoxVS
                // 	
                nodeTextBoxVS.DataPropertyName = "Text";
                nodeTextBoxVS.IncrementalSearchEnabled = true;
                nodeTextBoxVS.LeftMargin = 3;
                nodeTextBoxVS.ParentColumn = null;
                nodeTextBoxVS.EditEnabled = false;//! would rename
                // 
                // treeVS
                // 
                treeViewAdvVS.BackColor = System.Drawing.SystemColors.Window;
                treeViewAdvVS.DefaultToolTipProvider = null;
                treeViewAdvVS.Dock = System.Windows.Forms.DockStyle.Fill;
                treeViewAdvVS.DragDropMarkColor = System.Drawing.Color.Black;
                treeViewAdvVS.LineColor = System.Drawing.SystemColors.ControlDark;
                treeViewAdvVS.Location = new System.Drawing.Point(0, 0);
                treeViewAdvVS.Model = null;
                treeViewAdvVS.Name = "treeHLSL";
                treeViewAdvVS.NodeControls.Add(nodeTextBoxVS);
                treeViewAdvVS.SelectedNode = null;
                treeViewAdvVS.AllowDrop = true;
                treeViewAdvVS.ItemDrag += treeView_ItemDrag;
                treeViewAdvVS.Size = new System.Drawing.Size(209, 342);
                treeViewAdvVS.TabIndex = 0;

                // 
                // panelVS
                // 	
                panelVS.Dock = System.Windows.Forms.DockStyle.Fill;
                panelVS.Location = new System.Drawing.Point(271, 25);
                panelVS.Name = "panel";
                panelVS.Size = new System.Drawing.Size(622, 684);
                panelVS.TabIndex = 4;
                // 
                // propertyGridNodeVS
                // 
                propertyGridNodeVS.Binder = null;
                propertyGridNodeVS.BorderStyle = System.Windows.Forms.BorderStyle.None;
                propertyGridNodeVS.CommentsBackColor = System.Drawing.SystemColors.Control;
                propertyGridNodeVS.CommentsForeColor = System.Drawing.SystemColors.ControlText;
                propertyGridNodeVS.CommentsHeight = 40;
                propertyGridNodeVS.CommentsVisibility = false;
                propertyGridNodeVS.DisplayMode = VisualHint.SmartPropertyGrid.PropertyGrid.DisplayModes.Categorized;
                propertyGridNodeVS.Dock = System.Windows.Forms.DockStyle.Fill;
                propertyGridNodeVS.EllipsisMode = VisualHint.SmartPropertyGrid.PropertyGrid.EllipsisModes.InsideEntryHighlighted;
                propertyGridNodeVS.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
                propertyGridNodeVS.GridBackColor = System.Drawing.SystemColors.Window;
                propertyGridNodeVS.GridDisabledForeColor = System.Drawing.SystemColors.GrayText;
                propertyGridNodeVS.GridForeColor = System.Drawing.SystemColors.ControlText;
                propertyGridNodeVS.HighlightedTextColor = System.Drawing.SystemColors.HighlightText;
                propertyGridNodeVS.LabelColumnWidth = 105;
                propertyGridNodeVS.LeftColumnWidth = 16;
                propertyGridNodeVS.Location = new System.Drawing.Point(0, 25);
                propertyGridNodeVS.MultiSelectMode = VisualHint.SmartPropertyGrid.PropertyGrid.MultiSelectModes.Single;
                propertyGridNodeVS.Name = "propertyGridNode";
                propertyGridNodeVS.PropertyVerticalMargin = 4;
                propertyGridNodeVS.ReadOnlyVisual = VisualHint.SmartPropertyGrid.PropertyGrid.ReadOnlyVisuals.FullGrey;
                propertyGridNodeVS.SelectedBkgColor = System.Drawing.SystemColors.Highlight;
                propertyGridNodeVS.SelectedNotFocusedBkgColor = System.Drawing.SystemColors.ActiveBorder;
                propertyGridNodeVS.Size = new System.Drawing.Size(271, 684);
                propertyGridNodeVS.TabIndex = 2;
                propertyGridNodeVS.Text = "Properties";
                propertyGridNodeVS.ToolbarVisibility = false;
                propertyGridNodeVS.ToolTipMode = VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.None;
                // 
                // graphControlVS
                // 
                var graphControlVS = new RENNOTIX.Tools.GraphControl.GraphControl();
                graphControlVS.Name = "graph";
                panelVS.Controls.Add(graphControlVS);
                graphControlVS.Dock = System.Windows.Forms.DockStyle.Fill;
                graphControlVS.AllowElementDrop = true;
                // Every selection change in this graph goes through Graph_SelectionChanged, which
                // updates the binder and this tab's grid.
                graphControlVS.SelectionChanged += new System.EventHandler(Graph_SelectionChanged);
                // 
                // splitContainer1VS
                // 
                splitContainer1VS.Dock = System.Windows.Forms.DockStyle.Fill;
                splitContainer1VS.Location = new System.Drawing.Point(0, 25);
                splitContainer1VS.Name = "splitContainer1";
                // 
                // splitContainer1VS.Panel1
                // 
                splitContainer1VS.Panel1.Controls.Add(propertyGridNodeVS);
                // 
                // splitContainer1VS.Panel2
                // 
                splitContainer1VS.Panel2.Controls.Add(splitContainer2VS);
                splitContainer1VS.Size = new System.Drawing.Size(1131, 706);
                // The outer splitter at 279 leaves room for the 271-wide grid; in the inner split
                // the graph panel gets the first 601 pixels and the tree the rest.
                splitContainer1VS.SplitterDistance = 279;
                splitContainer1VS.TabIndex = 6;
                // 
                // splitContainer2VS
                // 
                splitContainer2VS.Dock = System.Windows.Forms.DockStyle.Fill;
                splitContainer2VS.Location = new System.Drawing.Point(0, 0);
                splitContainer2VS.Name = "splitContainer2";
                // 
                // splitContainer2VS.Panel1
                // 
                splitContainer2VS.Panel1.Controls.Add(panelVS);
                // 
                // splitContainer2VS.Panel2
                // 
                splitContainer2VS.Panel2.Controls.Add(treeViewAdvVS);
                splitContainer2VS.Size = new System.Drawing.Size(848, 706);
                splitContainer2VS.SplitterDistance = 601;
                splitContainer2VS.TabIndex = 0;

                // 	
                // TreeModel
                // 
                TreeModel modelHLSL = new TreeModel();
                // Walks the category split on '/', dropping empty parts, and reuses a child whose
                // Text matches or adds a new folder node. It then always appends a leaf for the
                // name. For example, category "Math/Vector" and name "Dot" give Root > Math >
                // Vector > Dot. An empty category puts the leaf under the root, and duplicate
                // names become separate leaves.
                Action<string, string> CreateHierarchicalNode = delegate(string category, string name)
                {
                    Node parent = modelHLSL.Root;

                    var categories = category.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in categories)
                    {
                        Node node = null;
                        for (int i = 0; i < parent.Nodes.Count; i++)
                        {
                            Node item = parent.Nodes[i];
                            // The match is by Text alone, so an existing leaf with the same text
                            // would be reused as the folder.
                            if (item.Text == str) { node = item; break; }
                        }
                        if (node == null)
                        {
                            node = new Node(str);
                            node.Tag = new MaterialClassEditor.NodeTreeItem() { Name = str, IsFolderNode = true };
                            parent.Nodes.Add(node);
                        }

                        parent = node;
                    }

                    Node childNode = new Node(name);
                    childNode.Tag = new MaterialClassEditor.NodeTreeItem() { Name = name };
                    parent.Nodes.Add(childNode);
                };

                // ToList makes a new list, so the IO template added below does not go into the
                // shared template collection.
                var nodes = NodeTemplateCollection.Instance.NodeTemplates.Values.ToList();
                if (shaderType == MaterialEditorModel.ShaderType.VertexShader)
                {
                    // The vertex tab adds a VS_OUTPUT template named "VSOut" in category "IO". The
                    // pixel tab adds "PSIn", which the loop below skips, so "PSIn" never appears
                    // in the tree.
                    nodes.Add( new NodeTemplate(
                        /*fileid*/null,
                        /*name*/"VSOut",
                        /*type*/NodeTemplate.eNODETYPE.VS_OUTPUT,
                        /*category*/"IO",
                        /*description*/"Vertex Shader Output"
                    ){
                        /*GUIColor*/ GUIColor=System.Drawing.Color.Yellow
                    });
                    
                }
                else if (shaderType == MaterialEditorModel.ShaderType.PixelShader)
                {
                    nodes.Add(new NodeTemplate(
                        /*fileid*/null,
                        /*name*/"PSIn",
                        /*type*/NodeTemplate.eNODETYPE.PS_INPUT,
                        /*category*/"IO",
                        /*description*/"Pixel Shader Input"
                    )
                    {
                        /*GUIColor*/ GUIColor = System.Drawing.Color.Yellow
                    });
                }

                // Sorting by category and then name decides the order in which folders and leaves
                // are inserted, because CreateHierarchicalNode only appends.
                nodes = nodes.OrderBy(x => x.Category).ThenBy(x => x.Name).ToList();
                foreach (var node in nodes)
                {
                    // "Rasterizer" and "PSIn" templates are never listed, so they cannot be
                    // dragged from the tree.
                    if (node.Name == "Rasterizer" || node.Name == "PSIn" /*cannot add*/) 
                        continue;
                    CreateHierarchicalNode(node.Category, node.Name);
                }

                // 
                // propertyGridNodeVS
                propertyGridNodeVS.Binder = graphBinder;
                // Each grid subscribes to the delete event for its own shader type; Dispose
                // removes these handlers by array slot.
                switch (shaderType)
                {
                    case MaterialEditorModel.ShaderType.VertexShader:
                        graphBinder.GraphNodeVSDeleted += propertyGridNodeVS.GraphNodeDeleted;
                        break;
                    case MaterialEditorModel.ShaderType.PixelShader:
                        graphBinder.GraphNodePSDeleted += propertyGridNodeVS.GraphNodeDeleted;
                        break;
                    default:
                        G2Debug.Fail("unknown shader type");
                        break;
                }

                // 
                // treeViewAdvVS
                // 
                treeViewAdvVS.Model = modelHLSL;

                tabPageVS.Controls.Add(splitContainer1VS);

                // Assigned last; the editor reads Graph and PropertyGrid from these properties
                // once construction returns.
                TabPage = tabPageVS;
                Graph = graphControlVS;
                PropertyGrid = propertyGridNodeVS;
            }
           
            private void Graph_SelectionChanged(object sender, EventArgs args)
            {
                // The binder gets its own copy of the selection, and the property grid reads it
                // when the node selection changes.
                List<IElement> elems = new List<IElement>(Graph.SelectedElements);

                //this is used by property grid in node selection changed
                graphBinder.SelectedElements = new List<IElement>(elems);

                // One element whose Tag is an INode is shown in the grid. Several elements are
                // re-applied with SetSelection and the grid is cleared. No selection, or a single
                // element of another kind, also clears the grid.
                if (elems.Count == 1)
                {
                    if (elems[0] != null && elems[0].Tag is INode)
                    {
                        PropertyGrid.SelectionChanged(elems[0].Tag as INode);
                        return;
                    }
                }
                else if (elems.Count > 1)
                {
                    Graph.SetSelection(elems);
                    PropertyGrid.SelectionChanged(null);
                    return;
                }
                PropertyGrid.SelectionChanged(null);
            }

            void treeView_ItemDrag(object sender, ItemDragEventArgs e)
            {               
                // Only a single dragged node starts a drag; multi-node drags and other item types
                // do nothing.
                TreeNodeAdv[] nodes = e.Item as TreeNodeAdv[];
                if (nodes == null)
                    return;

                if (nodes.Length == 1)
                {
                    // The tree node's Tag is the model Node, and that Node's Tag is the
                    // NodeTreeItem set in CreateHierarchicalNode.
                    Node node = nodes[0].Tag as Node;
                    var item = node.Tag as MaterialClassEditor.NodeTreeItem;

                    // Folders are never dragged; only template leaves are.
                    if (item.IsFolderNode)
                        return;

                    var dragData = new DataObject();
                    dragData.SetData(item);

                    // The drag starts from the editor with the NodeTreeItem as data and Copy as
                    // the only allowed effect.
                    materialClassEditor.DoDragDrop(dragData, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Data behind each template tree node; folders and leaves both carry a Name, and only
        /// folders set IsFolderNode.
        /// </summary>
        protected internal class NodeTreeItem : IComparable, INotifyPropertyChanged
        {
            public bool IsFolderNode { get; set; }
            private string name;
            private string fullName;

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public string FullName
            {
                get { return fullName; }
                set { fullName = value; }
            }

            public string ToolTip
            {
                get
                {
                    // Looks up the template by the item's name each time the property is read.
                    var nt = NodeTemplateCollection.Instance.GetNodeTemplate(name);
                    return nt.Description;
                }
            }

            public int CompareTo(object obj)
            {
                // Items are ordered by name with string.CompareTo. Any object that is not a
                // NodeTreeItem, including null, gives -1, which puts this item first.
                NodeTreeItem item = obj as NodeTreeItem;
                if (item != null)
                    return name.CompareTo(item.name);
                else
                    return -1;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                // The event is raised only when there are subscribers, with the property name
                // passed in.
                if (this.PropertyChanged != null)
                {
                    var e = new PropertyChangedEventArgs(propertyName);
                    PropertyChanged(this, e);
                }
            }
        }
    }
}
