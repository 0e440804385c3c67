using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.ToolsBase.Controls;
using System.Windows.Forms;

namespace RENNOTIX.Editor.SelectionSetServices
{
  partial class SelectionSetView
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if(disposing && (components != null))
      {
        if(this.selectionSetManager != null)
        {
          this.selectionSetManager.SelectionSetsChanged -= selectionSetManager_SelectionSetsChanged;
          this.selectionSetManager.SceneSelectionChanged -= selectionSetManager_SceneSelectionChanged;
          this.selectionSetManager.SelectionSetCreated -= selectionSetManager_SelectionSetCreated;
        }

        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectionSetView));
      this.icons = new System.Windows.Forms.ImageList(this.components);
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.ilStates = new System.Windows.Forms.ImageList(this.components);
      this.toolStrip1 = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
      this.tbtnAddSet = new System.Windows.Forms.ToolStripButton();
      this.tbtnAddLiveFolder = new System.Windows.Forms.ToolStripButton();
      this.tbtnAddLiveType = new System.Windows.Forms.ToolStripButton();
      this.tbtnDelete = new System.Windows.Forms.ToolStripButton();
      this.tbtnAddToSet = new System.Windows.Forms.ToolStripButton();
      this.tbtnRenameSet = new System.Windows.Forms.ToolStripButton();
      this.tvaSets = new RENNOTIX.Editor.SelectionSetServices.SelectionSetView.SelectionSetViewTreeViewAdv();
      this.tcName = new Aga.Controls.Tree.TreeColumn();
      this.tcHidden = new Aga.Controls.Tree.TreeColumn();
      this.tcFrozen = new Aga.Controls.Tree.TreeColumn();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // icons
      // 
      this.icons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons.ImageStream")));
      this.icons.TransparentColor = System.Drawing.Color.Transparent;
      this.icons.Images.SetKeyName(0, "bullet_white.png");
      this.icons.Images.SetKeyName(1, "bullet_black.png");
      this.icons.Images.SetKeyName(2, "set.PNG");
      this.icons.Images.SetKeyName(3, "cross.png");
      this.icons.Images.SetKeyName(4, "bullet_green.png");
      this.icons.Images.SetKeyName(5, "folder.png");
      // 
      // ilStates
      // 
      this.ilStates.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilStates.ImageStream")));
      this.ilStates.TransparentColor = System.Drawing.Color.Transparent;
      this.ilStates.Images.SetKeyName(0, "Empty.png");
      this.ilStates.Images.SetKeyName(1, "accept.png");
      this.ilStates.Images.SetKeyName(2, "ContainsHiddenElement.png");
      // 
      // toolStrip1
      // 
      this.toolStrip1.ClickThrough = true;
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbtnAddSet,
            this.tbtnAddLiveFolder,
            this.tbtnAddLiveType,
            this.tbtnDelete,
            this.tbtnAddToSet,
            this.tbtnRenameSet});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(295, 25);
      this.toolStrip1.TabIndex = 8;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // tbtnAddSet
      // 
      this.tbtnAddSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnAddSet.Image = ((System.Drawing.Image)(resources.GetObject("tbtnAddSet.Image")));
      this.tbtnAddSet.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnAddSet.Name = "tbtnAddSet";
      this.tbtnAddSet.Size = new System.Drawing.Size(23, 22);
      this.tbtnAddSet.Text = "Add Regular Set";
      this.tbtnAddSet.ToolTipText = "Create a new manual Selection Set with the current selection";
      this.tbtnAddSet.Click += new System.EventHandler(this.tbtnAddSet_Click);
      // 
      // tbtnAddLiveFolder
      // 
      this.tbtnAddLiveFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnAddLiveFolder.Image = ((System.Drawing.Image)(resources.GetObject("tbtnAddLiveFolder.Image")));
      this.tbtnAddLiveFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnAddLiveFolder.Name = "tbtnAddLiveFolder";
      this.tbtnAddLiveFolder.Size = new System.Drawing.Size(23, 22);
      this.tbtnAddLiveFolder.Text = "Create a new Live Folder Set from the selected entity";
      this.tbtnAddLiveFolder.Click += new System.EventHandler(this.tbtnAddLiveFolder_Click);
      // 
      // tbtnAddLiveType
      // 
      this.tbtnAddLiveType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnAddLiveType.Image = ((System.Drawing.Image)(resources.GetObject("tbtnAddLiveType.Image")));
      this.tbtnAddLiveType.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnAddLiveType.Name = "tbtnAddLiveType";
      this.tbtnAddLiveType.Size = new System.Drawing.Size(23, 22);
      this.tbtnAddLiveType.Text = "Create a new Live Type Set from the (Type) of the selected entity";
      this.tbtnAddLiveType.Click += new System.EventHandler(this.tbtnAddLiveType_Click);
      // 
      // tbtnDelete
      // 
      this.tbtnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnDelete.Image = ((System.Drawing.Image)(resources.GetObject("tbtnDelete.Image")));
      this.tbtnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnDelete.Name = "tbtnDelete";
      this.tbtnDelete.Size = new System.Drawing.Size(23, 22);
      this.tbtnDelete.Text = "Delete";
      this.tbtnDelete.ToolTipText = "Delete the selected Sets or Set content";
      this.tbtnDelete.Click += new System.EventHandler(this.tbtnDelete_Click);
      // 
      // tbtnAddToSet
      // 
      this.tbtnAddToSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnAddToSet.Image = ((System.Drawing.Image)(resources.GetObject("tbtnAddToSet.Image")));
      this.tbtnAddToSet.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnAddToSet.Name = "tbtnAddToSet";
      this.tbtnAddToSet.Size = new System.Drawing.Size(23, 22);
      this.tbtnAddToSet.Text = "Add to set";
      this.tbtnAddToSet.ToolTipText = "Add currently selected entities to the selected Manual Set";
      this.tbtnAddToSet.Click += new System.EventHandler(this.tbtnAddToSet_Click);
      // 
      // tbtnRenameSet
      // 
      this.tbtnRenameSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnRenameSet.Image = ((System.Drawing.Image)(resources.GetObject("tbtnRenameSet.Image")));
      this.tbtnRenameSet.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnRenameSet.Name = "tbtnRenameSet";
      this.tbtnRenameSet.Size = new System.Drawing.Size(23, 22);
      this.tbtnRenameSet.Text = "Edit name";
      this.tbtnRenameSet.ToolTipText = "Edit set\'s name";
      this.tbtnRenameSet.Click += new System.EventHandler(this.tbtnRenameSet_Click);
      // 
      // tvaSets
      // 
      this.tvaSets.AllowDrop = true;
      this.tvaSets.BackColor = System.Drawing.SystemColors.Window;
      this.tvaSets.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tvaSets.Columns.Add(this.tcName);
      this.tvaSets.Columns.Add(this.tcHidden);
      this.tvaSets.Columns.Add(this.tcFrozen);
      this.tvaSets.DefaultToolTipProvider = null;
      this.tvaSets.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvaSets.DragDropMarkColor = System.Drawing.Color.Red;
      this.tvaSets.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tvaSets.GridLineStyle = Aga.Controls.Tree.GridLineStyle.Vertical;
      this.tvaSets.LineColor = System.Drawing.SystemColors.ControlDark;
      this.tvaSets.Location = new System.Drawing.Point(0, 25);
      this.tvaSets.Model = null;
      this.tvaSets.Name = "tvaSets";
      this.tvaSets.Owner = null;
      this.tvaSets.RowHeight = 18;
      this.tvaSets.ScrollFirstColumnOnly = false;
      this.tvaSets.SelectedNode = null;
      this.tvaSets.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
      this.tvaSets.Size = new System.Drawing.Size(295, 244);
      this.tvaSets.TabIndex = 7;
      this.tvaSets.UseColumns = true;
      this.tvaSets.SelectionChanged += new System.EventHandler(this.tvaSets_SelectionChanged);
      this.tvaSets.Collapsed += new System.EventHandler<Aga.Controls.Tree.TreeViewAdvEventArgs>(this.tvaSets_Collapsed);
      this.tvaSets.Expanded += new System.EventHandler<Aga.Controls.Tree.TreeViewAdvEventArgs>(this.tvaSets_Expanded);
      // 
      // tcName
      // 
      this.tcName.Header = "Name";
      this.tcName.SortOrder = System.Windows.Forms.SortOrder.None;
      this.tcName.TooltipText = null;
      this.tcName.Width = 200;
      // 
      // tcHidden
      // 
      this.tcHidden.Header = "H";
      this.tcHidden.MaxColumnWidth = 24;
      this.tcHidden.MinColumnWidth = 24;
      this.tcHidden.SortOrder = System.Windows.Forms.SortOrder.None;
      this.tcHidden.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.tcHidden.TooltipText = "Hidden";
      this.tcHidden.Width = 24;
      // 
      // tcFrozen
      // 
      this.tcFrozen.Header = "F";
      this.tcFrozen.MaxColumnWidth = 24;
      this.tcFrozen.MinColumnWidth = 24;
      this.tcFrozen.SortOrder = System.Windows.Forms.SortOrder.None;
      this.tcFrozen.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.tcFrozen.TooltipText = "Frozen";
      this.tcFrozen.Width = 24;
      // 
      // SelectionSetView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.tvaSets);
      this.Controls.Add(this.toolStrip1);
      this.Name = "SelectionSetView";
      this.Size = new System.Drawing.Size(295, 269);
      this.Tag = "Help: Selection Sets";
      this.Text = "Selection Sets";
      this.ParentChanged += new System.EventHandler(this.SelectionSetView_ParentChanged);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.ImageList icons;
    private System.Windows.Forms.ToolTip toolTip1;
    private SelectionSetViewTreeViewAdv tvaSets;
    private TreeColumn tcName;
    private TreeColumn tcHidden;
    private TreeColumn tcFrozen;
    private System.Windows.Forms.ImageList ilStates;
    private ToolStripEx toolStrip1;
    private ToolStripButton tbtnAddSet;
    private ToolStripButton tbtnDelete;
    private ToolStripButton tbtnAddToSet;
    private ToolStripButton tbtnRenameSet;
    private ToolStripButton tbtnAddLiveFolder;
    private ToolStripButton tbtnAddLiveType;
    private NodeTextBox nodectlName;
  }
}
