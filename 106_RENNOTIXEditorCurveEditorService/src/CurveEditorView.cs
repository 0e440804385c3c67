/*
 * Hosts a curve editor in a docked window so that Curve-typed properties of scene entities can be
 * edited. EditCurve clones a property's current value into the editor and records a CurveEditInfo
 * for it. editInfos, curveEditor.Curves, the lvCurves items and the cmbActiveCurve items are kept
 * parallel by index, and most handlers index one list by another's position. Edits made in the
 * editor are written back to every entity of the matching CurveEditInfo through entity commands.
 * Scene rename, property-change and removal events update or prune the entries. The
 * updatingActiveCurveCombo and changingCurve flags suppress re-entrant handling while the view
 * itself drives a change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.CurveEditor;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.EntityCommands;
using TelmeVex;

namespace RENNOTIX.Editor.CurveEditorServices
{   
  /// <summary>
  /// Summary description for CurveEditorView.
  /// </summary>
  public class CurveEditorView : RENNOTIX.ToolsBase.Docking.DockWindow
	{
	  /// <summary>
	  /// Required designer variable.
	  /// </summary>
	  private System.ComponentModel.IContainer components;
    /// <summary>
    /// Curve i in its Curves list belongs to editInfos[i].
    /// </summary>
    private RENNOTIX.Tools.CurveEditor.CurveEditor curveEditor;
		private System.Windows.Forms.SplitContainer scPanels;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.ToolStrip tsButtons;
    private System.Windows.Forms.ToolStripButton tbtnMulti;
    private System.Windows.Forms.ComboBox cmbActiveCurve;
    private System.Windows.Forms.ListView lvCurves;
    private System.Windows.Forms.ColumnHeader chName;
    private System.Windows.Forms.ImageList ilCurves;

    private RENNOTIX.Tools.Editor.Model.Scene currentScene;
    /// <summary>
    /// One entry per edited curve, in the same order as curveEditor.Curves, lvCurves.Items and
    /// cmbActiveCurve.Items.
    /// </summary>
    private List<CurveEditInfo> editInfos = new List<CurveEditInfo>();
    /// <summary>
    /// Set while the view changes the combo selection itself, so
    /// cmbActiveCurve_SelectedIndexChanged does not treat the change as a user choice.
    /// </summary>
    private bool updatingActiveCurveCombo = false;
    /// <summary>
    /// True while curveEditor_CurveChanged writes values back, so Scene_EntityPropertyValueChanged
    /// does not replace the edited curve with a copy of the value just written.
    /// </summary>
    private bool changingCurve = false;

    public CurveEditorView(CurveEditorService service)
    {
		  //
		  // Required for Windows Form Designer support
		  //
		  InitializeComponent();

      // With this subscription, the current curves are dropped whenever another document becomes
      // current.
      RENNOTIX.Editor.Services.IDOMService domService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IDOMService>();
      G2Debug.Assert(domService != null);
      domService.CurrentDocumentChanged += OnDocumentChanged;
    }

	  /// <summary>
	  /// Clean up any resources being used.
	  /// </summary>
	  protected override void Dispose(bool disposing)
	  {
		  if (disposing && components != null)
		  {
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurveEditorView));
      this.curveEditor = new RENNOTIX.Tools.CurveEditor.CurveEditor();
      this.scPanels = new System.Windows.Forms.SplitContainer();
      this.lvCurves = new System.Windows.Forms.ListView();
      this.chName = new System.Windows.Forms.ColumnHeader();
      this.ilCurves = new System.Windows.Forms.ImageList(this.components);
      this.panel1 = new System.Windows.Forms.Panel();
      this.cmbActiveCurve = new System.Windows.Forms.ComboBox();
      this.tsButtons = new System.Windows.Forms.ToolStrip();
      this.tbtnMulti = new System.Windows.Forms.ToolStripButton();
      this.scPanels.Panel1.SuspendLayout();
      this.scPanels.Panel2.SuspendLayout();
      this.scPanels.SuspendLayout();
      this.panel1.SuspendLayout();
      this.tsButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // curveEditor
      // 
      this.curveEditor.ActualTime = 0D;
      this.curveEditor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
      this.curveEditor.ContentBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
      this.curveEditor.ControlPointColors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(124)))), ((int)(((byte)(194))))),
        System.Drawing.Color.FromArgb(((int)(((byte)(161)))), ((int)(((byte)(144)))), ((int)(((byte)(215)))))};
      this.curveEditor.Dock = System.Windows.Forms.DockStyle.Fill;
      this.curveEditor.EnableEditConstraints = true;
      this.curveEditor.FocusedFrameColor = System.Drawing.Color.DarkOrange;
      this.curveEditor.Font = new System.Drawing.Font("Tahoma", 6.75F);
      this.curveEditor.FrameColor = System.Drawing.Color.Black;
      this.curveEditor.GridColor = System.Drawing.Color.Silver;
      this.curveEditor.KeyColor = System.Drawing.Color.DeepSkyBlue;
      this.curveEditor.KeyFrameColor = System.Drawing.Color.Navy;
      this.curveEditor.KeyHoverColor = System.Drawing.Color.White;
      this.curveEditor.KeySelectedColor = System.Drawing.Color.Orange;
      this.curveEditor.KeySelectedFrameColor = System.Drawing.Color.DarkOrange;
      this.curveEditor.Location = new System.Drawing.Point(0, 0);
      this.curveEditor.LockEndKeys = false;
      this.curveEditor.MinimumSize = new System.Drawing.Size(90, 56);
      this.curveEditor.Name = "curveEditor";
      this.curveEditor.ScaleColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
      this.curveEditor.SelectionAlpha = 64;
      this.curveEditor.SelectionColor = System.Drawing.Color.CornflowerBlue;
      this.curveEditor.Size = new System.Drawing.Size(530, 315);
      this.curveEditor.TabIndex = 0;
      this.curveEditor.Text = "curveEditor1";
      this.curveEditor.TimeColor = System.Drawing.Color.Blue;
      this.curveEditor.TooltipColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(105)))), ((int)(((byte)(131)))));
      this.curveEditor.TooltipTextColor = System.Drawing.Color.White;
      this.curveEditor.ValueColor = System.Drawing.Color.RoyalBlue;
      this.curveEditor.CurveLockingChanged += new RENNOTIX.Tools.CurveEditor.CurveEventHandler(this.curveEditor_CurveLockingChanged);
      this.curveEditor.EndChanges += new RENNOTIX.Tools.G2Utility.EndChangesHandler(this.curveEditor_EndChanges);
      this.curveEditor.BeginChanges += new RENNOTIX.Tools.G2Utility.BeginChangesHandler(this.curveEditor_BeginChanges);
      this.curveEditor.CurveChanged += new RENNOTIX.Tools.CurveEditor.CurveEventHandler(this.curveEditor_CurveChanged);
      this.curveEditor.ActiveCurveChanged += new RENNOTIX.Tools.CurveEditor.CurveEventHandler(this.curveEditor_ActiveCurveChanged);
      this.curveEditor.MouseEnter += new EventHandler(curveEditor_MouseEnter);
      this.curveEditor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CurveEditorView_KeyDown);
      // 
      // scPanels
      // 
      this.scPanels.Dock = System.Windows.Forms.DockStyle.Fill;
      this.scPanels.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
      this.scPanels.Location = new System.Drawing.Point(0, 21);
      this.scPanels.Name = "scPanels";
      // 
      // scPanels.Panel1
      // 
      this.scPanels.Panel1.Controls.Add(this.lvCurves);
      this.scPanels.Panel1Collapsed = true;
      this.scPanels.Panel1MinSize = 50;
      // 
      // scPanels.Panel2
      // 
      this.scPanels.Panel2.Controls.Add(this.curveEditor);
      this.scPanels.Panel2MinSize = 100;
      this.scPanels.Size = new System.Drawing.Size(530, 315);
      this.scPanels.SplitterDistance = 167;
      this.scPanels.TabIndex = 2;
      // 
      // lvCurves
      // 
      this.lvCurves.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName});
      this.lvCurves.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvCurves.FullRowSelect = true;
      this.lvCurves.Location = new System.Drawing.Point(0, 0);
      this.lvCurves.Name = "lvCurves";
      this.lvCurves.ShowGroups = false;
      this.lvCurves.ShowItemToolTips = true;
      this.lvCurves.Size = new System.Drawing.Size(167, 100);
      this.lvCurves.SmallImageList = this.ilCurves;
      this.lvCurves.TabIndex = 0;
      this.lvCurves.UseCompatibleStateImageBehavior = false;
      this.lvCurves.View = System.Windows.Forms.View.Details;
      this.lvCurves.DoubleClick += new System.EventHandler(this.lvCurves_DoubleClick);
      this.lvCurves.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvCurves_KeyDown);
      // 
      // chName
      // 
      this.chName.Text = "Curves";
      this.chName.Width = 148;
      // 
      // ilCurves
      // 
      this.ilCurves.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilCurves.ImageStream")));
      this.ilCurves.TransparentColor = System.Drawing.Color.Transparent;
      this.ilCurves.Images.SetKeyName(0, "BigLock.png");
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.cmbActiveCurve);
      this.panel1.Controls.Add(this.tsButtons);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(530, 21);
      this.panel1.TabIndex = 3;
      // 
      // cmbActiveCurve
      // 
      this.cmbActiveCurve.Dock = System.Windows.Forms.DockStyle.Fill;
      this.cmbActiveCurve.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbActiveCurve.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.cmbActiveCurve.FormattingEnabled = true;
      this.cmbActiveCurve.Location = new System.Drawing.Point(0, 0);
      this.cmbActiveCurve.Name = "cmbActiveCurve";
      this.cmbActiveCurve.Size = new System.Drawing.Size(459, 21);
      this.cmbActiveCurve.TabIndex = 5;
      this.cmbActiveCurve.SelectedIndexChanged += new System.EventHandler(this.cmbActiveCurve_SelectedIndexChanged);
      // 
      // tsButtons
      // 
      this.tsButtons.AutoSize = false;
      this.tsButtons.CanOverflow = false;
      this.tsButtons.Dock = System.Windows.Forms.DockStyle.Right;
      this.tsButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.tsButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbtnMulti});
      this.tsButtons.Location = new System.Drawing.Point(459, 0);
      this.tsButtons.Name = "tsButtons";
      this.tsButtons.Size = new System.Drawing.Size(71, 21);
      this.tsButtons.TabIndex = 4;
      this.tsButtons.Text = "toolStrip1";
      // 
      // tbtnMulti
      // 
      this.tbtnMulti.CheckOnClick = true;
      this.tbtnMulti.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.tbtnMulti.Image = ((System.Drawing.Image)(resources.GetObject("tbtnMulti.Image")));
      this.tbtnMulti.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnMulti.Name = "tbtnMulti";
      this.tbtnMulti.Size = new System.Drawing.Size(69, 19);
      this.tbtnMulti.Text = "Multi";
      this.tbtnMulti.ToolTipText = "Enable/Disable editing multiple curves at a time";
      this.tbtnMulti.CheckedChanged += new System.EventHandler(this.tbtnMulti_CheckedChanged);
      // 
      // CurveEditorView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.scPanels);
      this.Controls.Add(this.panel1);
      this.Name = "CurveEditorView";
      this.Size = new System.Drawing.Size(530, 336);
      this.Text = "Curve Editor";
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CurveEditorView_KeyDown);
      this.scPanels.Panel1.ResumeLayout(false);
      this.scPanels.Panel2.ResumeLayout(false);
      this.scPanels.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.tsButtons.ResumeLayout(false);
      this.tsButtons.PerformLayout();
      this.ResumeLayout(false);
    }
		#endregion

    public void EditCurve(IEnumerable<Entity> entities, string propertyName)
    {      
      // The predicate keeps only entities whose named property has the Curve type and that are not
      // already in an edit for that property. For example, if two entities are passed and one is
      // already being edited, only the other remains.
      List<Entity> entityList = new List<Entity>(NxEnum.Select(entities, e=>
        {
          PropertyInfo pi = e.GetPropertyInfo(propertyName);
          Type type = TypeInfoManager.GetType(pi.DataTypeID);
          return type == typeof(Curve) && GetPropertyEditIndex(e, propertyName) == -1;
        }));

      if(entityList.Count == 0)
        return;

      // In single mode a new edit replaces the previous ones; passing false detaches the scene
      // handlers so they can be attached again below.
      if(!tbtnMulti.Checked)
        RemoveAllCurves(false);

      // One shared initial value from the property grid utility seeds the curve for all entities
      // in the edit.
      Curve refCurve = (Curve) EntityPropertyGridUtility.GetInitialPropertyValue(entityList, propertyName).value;

      G2Debug.Assert(refCurve != null);
      CurveEditInfo info = new CurveEditInfo(entityList, propertyName);
      editInfos.Add(info);
      
      // Scene handlers are attached once, to the first entity's scene, on the first edit after a
      // reset.
      if(currentScene == null)
      {
        currentScene = entityList[0].Scene;
        currentScene.HierarchyChanged += Scene_HierarchyChanged;
        currentScene.EntityPropertyValueChanged += Scene_EntityPropertyValueChanged;
        currentScene.EntityRenamed += Scene_EntityRenamed;
      }

      // The editor works on a clone, so an entity's stored value changes only through the commands
      // issued in curveEditor_CurveChanged.
      Curve toEdit = refCurve.Clone();
      // Gives the curve the same text as its list item and combo entry.
      toEdit.Name = info.ToString();
      curveEditor.Curves.Add(toEdit);
      curveEditor.ZoomToCurve(toEdit);     

      RefreshListBox();      
      RefreshActiveCurveCombo();

      // Set after the refreshes, because the ActiveCurveChanged handler styles lvCurves.Items by
      // index and needs the new item to exist.
      curveEditor.ActiveCurve = toEdit;
    }

    /// <summary>
    /// Linear search returning the index of the first edit with the same property that contains the
    /// entity, or -1.
    /// </summary>
    int GetPropertyEditIndex(Entity entity, string propertyName)
    {  
      for(int i = 0; i < editInfos.Count; i++)
      {
        if(propertyName == editInfos[i].propertyName && editInfos[i].entities.Contains(entity))
          return i;
      }
      return -1;
    }

    class CurveEditInfo
    {      
      public List<Entity> entities;
      public string propertyName = "";

      public CurveEditInfo(List<Entity> entities, string propertyName)
      {
        G2Debug.Assert(entities.Count > 0 && !string.IsNullOrEmpty(propertyName));
        this.entities = entities;        
        this.propertyName = propertyName;
      }
     
      /// <summary>
      /// Produces, for example, "Color on Box" for one entity and "Color on (Box, Sphere)" for two;
      /// the first flag keeps the separator off the first name.
      /// </summary>
      public override string ToString()
      {
        if(entities.Count == 1)
          return string.Format("{0} on {1}", propertyName, entities[0].Name);

        StringBuilder sb = new StringBuilder(propertyName);
        sb.Append(" on (");
        bool first = false;
        foreach(Entity ent in entities)
        {
          if(first)
            sb.Append(", ");          
          else          
            first = true;          
          
          sb.Append(ent.Name);
        }
        sb.Append(")");
        return sb.ToString();
      }
    }

    /// <summary>
    /// A null document leaves the curves as they are; any other document clears them, passing true,
    /// which skips detaching the scene handlers.
    /// </summary>
    private void OnDocumentChanged(IEntityDocument newCurrentDocument)
    {
      if(newCurrentDocument == null)
        return;
      RemoveAllCurves(true);
    }

    #region ListBox stuff
    /// <summary>
    /// Rebuilds every item: the item at the active index is bold, and a locked curve gets image 0
    /// from ilCurves.
    /// </summary>
    void RefreshListBox()
    {
      lvCurves.BeginUpdate();
      lvCurves.Items.Clear();
      for(int i = 0; i < editInfos.Count; i++)
      {
        CurveEditInfo info = editInfos[i];
        ListViewItem item = new ListViewItem(info.ToString());
        if(i == curveEditor.ActiveCurveIndex)
          item.Font = new Font(lvCurves.Font, FontStyle.Bold);

        if(curveEditor.IsCurveLocked(i))
          item.ImageIndex = 0;

        lvCurves.Items.Add(item);
      }
      lvCurves.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
      lvCurves.EndUpdate();
    }

    /// <summary>
    /// Restyles the existing items in place and expects lvCurves to already hold at least
    /// editInfos.Count items.
    /// </summary>
    void UpdateListItemStates()
    {
      lvCurves.BeginUpdate();
      for(int i = 0; i < editInfos.Count; i++)
      {
        ListViewItem item = lvCurves.Items[i];
        if(i == curveEditor.ActiveCurveIndex)
          item.Font = new Font(lvCurves.Font, FontStyle.Bold);
        else
          item.Font = lvCurves.Font;

        item.ImageIndex = curveEditor.IsCurveLocked(i) ? 0 : -1;
      }
      lvCurves.EndUpdate();
      lvCurves.Refresh();
    }

    void RefreshActiveCurveCombo()
    {
      updatingActiveCurveCombo = true;
      cmbActiveCurve.BeginUpdate();
      cmbActiveCurve.Items.Clear();
      foreach(CurveEditInfo info in editInfos)
        cmbActiveCurve.Items.Add(info);
      
      cmbActiveCurve.EndUpdate();
      // The combo is enabled only when there is a choice; with no entries, Clear leaves no
      // selection.
      cmbActiveCurve.Enabled = editInfos.Count > 1;      
      
      // These selection changes run with the flag set, so the combo handler ignores them.
      if(editInfos.Count == 1)
        cmbActiveCurve.SelectedIndex = 0;
      else if(editInfos.Count > 1)
        cmbActiveCurve.SelectedIndex = curveEditor.ActiveCurveIndex;

      updatingActiveCurveCombo = false;
    }
    #endregion

    /// <summary>
    /// Does nothing when no scene is tracked, that is, when nothing has been edited since the last
    /// reset. With sceneChanged true, the scene subscriptions are left in place.
    /// </summary>
    private void RemoveAllCurves(bool sceneChanged)
    {
      if(currentScene != null)
      {
        curveEditor.Curves.Clear();
        if(!sceneChanged)
        {
          currentScene.HierarchyChanged -= Scene_HierarchyChanged;
          currentScene.EntityPropertyValueChanged -= Scene_EntityPropertyValueChanged;
          currentScene.EntityRenamed -= Scene_EntityRenamed;
        }        
        editInfos.Clear();
        currentScene = null;
        RefreshListBox();      
        RefreshActiveCurveCombo();
      }
    }

    #region Event handlers
    /// <summary>
    /// Writes the edited curve back to the entities. With several entities, the SetProperty calls
    /// are grouped into one "Curve changed" command, so a single undo reverts them all. Each entity
    /// receives its own clone rather than one shared instance.
    /// </summary>
    private void curveEditor_CurveChanged(object sender, Curve curve)
    {
      changingCurve = true;
      int curveIndex = curveEditor.Curves.IndexOf(curve);
      // Relies on curve index and edit index being the same.
      G2Debug.Assert(curveIndex >= 0 && curveIndex < editInfos.Count);
      CurveEditInfo info = editInfos[curveIndex];

      if(info.entities.Count > 1)
        CommandManager.BeginCommand("Curve changed");
      
      foreach(Entity entity in info.entities)
      {
        CoreEntityCommands.SetProperty(entity, 
                                     info.propertyName, 
                                     curve.Clone());
      }

      if(info.entities.Count > 1)
        CommandManager.EndCommand();

      changingCurve = false;
    }

    /// <summary>
    /// Closes the command opened in curveEditor_BeginChanges; a cancelled edit is discarded with
    /// CancelCommand instead of being committed.
    /// </summary>
    private void curveEditor_EndChanges(object sender, bool cancelChanges)
    {      
      if(cancelChanges)      
        CommandManager.CancelCommand();      
      else      
        CommandManager.EndCommand();      
    }

    /// <summary>
    /// Opens a command around an interactive edit, so the edit ends up as one undo step.
    /// </summary>
    private void curveEditor_BeginChanges(object sender, string description)
    {      
      CommandManager.BeginCommand(description);
    }    

    /// <summary>
    /// Every edit containing the renamed entity regenerates its text for both the list item and the
    /// curve name. The combo is rebuilt because its items display ToString.
    /// </summary>
    private void Scene_EntityRenamed(Entity entity, string name, string oldName)
    {
      RefreshActiveCurveCombo();
      lvCurves.BeginUpdate();
      for(int i = 0; i < editInfos.Count; i++)
      {
        if(editInfos[i].entities.Contains(entity))
        {
          ListViewItem item = lvCurves.Items[i];
          string newText = editInfos[i].ToString();
          item.Text = newText;          
          curveEditor.Curves[i].Name = newText;
        }
      }
      lvCurves.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
      lvCurves.EndUpdate();
    }

    /// <summary>
    /// Only the first entity of each edit is compared. An outside change to it, such as an undo,
    /// replaces the editor's curve at that index with a fresh clone.
    /// </summary>
    private void Scene_EntityPropertyValueChanged(Entity entity, string propertyName, object previousValue)
    {
      if(!changingCurve)
      {
        for(int i = 0; i < editInfos.Count; i++)
        {
          CurveEditInfo info = editInfos[i];
          if(entity == info.entities[0] && propertyName == info.propertyName)
          {
            Curve newValue = (Curve) entity.GetPropertyValue(propertyName);
            G2Debug.Assert(newValue != null);
            curveEditor.Curves[i] = newValue.Clone();
          }
        }
      }
    }

    /// <summary>
    /// Only removals are handled. The loop runs backwards so that RemoveAt does not shift entries
    /// not yet visited. For example, with edits [A] and [A, B], removing A deletes entry 0 and
    /// leaves "(B)" at index 0.
    /// </summary>
    private void Scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
    {
      if(changeType != EntitySceneData.HierarchyChangeType.Remove)
        return;

      bool changed = false;
      for(int i = editInfos.Count - 1; i >= 0; i--)
      {
        CurveEditInfo info = editInfos[i];
        foreach(Entity entity in entities)
        {
          // An edit shrinks when one of its entities is removed; an edit with no entities left
          // loses its curve as well.
          if(info.entities.Remove(entity))
            changed = true;
        }
        if(info.entities.Count == 0)
        {
          curveEditor.Curves.RemoveAt(i);
          editInfos.RemoveAt(i);
        }
      }

      // When nothing remains, a full reset detaches the handlers and refreshes the list and combo.
      if(editInfos.Count == 0)
      {
        RemoveAllCurves(false);
        return;
      }

      if(changed)
      {
        RefreshListBox();      
        RefreshActiveCurveCombo();
      }
    }
    #endregion    

    #region Helpers
    /// <summary>
    /// Handles KeyDown for both the view and the editor. KeyData includes the modifiers, so only
    /// Ctrl+Z and Ctrl+Y match the undo and redo cases. Escape clears all curves.
    /// </summary>
    void CurveEditorView_KeyDown(object sender, KeyEventArgs e)
    {
      
      switch(e.KeyData)
      {
        case Keys.Control | Keys.Z:
          Undo();
          break;
        case Keys.Control | Keys.Y:
          Redo();
          break;
        case Keys.Escape:
          RemoveAllCurves(false);
          break;
      }
    }

    void Undo()
    {
      if(CommandManager.CanUndo)
        CommandManager.Undo();
    }

    void Redo()
    {
      if(CommandManager.CanRedo)
        CommandManager.Redo();
    }

    private void CurveEditorView_ToolWindowVisibleChanged(object sender, EventArgs e)
    {
      if(!Visible)
        RemoveAllCurves(false);
    }

    /// <summary>
    /// Unchecking Multi collapses the list panel and keeps only the active curve, or curve 0 when
    /// none is active. For example, with 3 curves and active index 1, indices 0 and 2 are removed.
    /// </summary>
    private void tbtnMulti_CheckedChanged(object sender, EventArgs e)
    {
      bool active = !tbtnMulti.Checked;
      scPanels.Panel1Collapsed = active;
      if(active && editInfos.Count > 1)
      {
        int activeCurveIndex = curveEditor.ActiveCurveIndex;
        if(activeCurveIndex < 0)
          activeCurveIndex = 0;

        RemoveCurves(GenerateIndices(0, editInfos.Count - 1, activeCurveIndex));
      }
    }

    /// <summary>
    /// Yields from..to inclusive, skipping except; GenerateIndices(0, 2, 1) yields 0 and 2.
    /// </summary>
    IEnumerable<int> GenerateIndices(int from, int to, int except)
    {
      for(int i = from;  i <= to; i++)
      {
        if(i == except)
          continue;
        yield return i;
      }
    }

    private void cmbActiveCurve_SelectedIndexChanged(object sender, EventArgs e)
    {
      if(!updatingActiveCurveCombo)
      {
        int activeCurveIndex = cmbActiveCurve.SelectedIndex;
        // A locked curve cannot become active, so the combo is set back to the editor's current
        // active index, with the flag set so this handler is not re-entered.
        if(curveEditor.IsCurveLocked(activeCurveIndex))
        {
          //not allowed to change active curve
          updatingActiveCurveCombo = true;
          cmbActiveCurve.SelectedIndex = curveEditor.ActiveCurveIndex;
          updatingActiveCurveCombo = false;
          return;
        }
        curveEditor.ActiveCurveIndex = activeCurveIndex;
      }
    }

    /// <summary>
    /// Double-clicking makes the focused item's curve active unless that curve is locked.
    /// </summary>
    private void lvCurves_DoubleClick(object sender, EventArgs e)
    {
      if(lvCurves.FocusedItem != null)
      {
        int curveIndex = lvCurves.FocusedItem.Index;
        if(!curveEditor.IsCurveLocked(curveIndex))
          curveEditor.ActiveCurveIndex = curveIndex;
      }      
    }

    /// <summary>
    /// Delete removes the selected curves; K toggles their locked state.
    /// </summary>
    private void lvCurves_KeyDown(object sender, KeyEventArgs e)
    {
      switch(e.KeyData)
      {
        case Keys.Delete:
          RemoveSelectedCurves();
          break;
        case Keys.K:
          SwitchSelectedCurvesLockedState();
          break;
      }
    }

    void SwitchSelectedCurvesLockedState()
    {
      // Each selected index is copied into a list before its curve's lock is toggled.
      List<int> indices = new List<int>(NxEnum.Cast<int>(lvCurves.SelectedIndices));
      foreach(int index in indices)        
        curveEditor.SwitchCurveLock(index);      
    }

    void RemoveSelectedCurves()
    {
      RemoveCurves(NxEnum.Cast<int>(lvCurves.SelectedIndices));
    }

    /// <summary>
    /// The indices are sorted and removed from the highest down, so earlier removals do not shift
    /// later ones; for example, {2, 0} sorts to [0, 2] and removes 2, then 0. Removing as many
    /// indices as there are edits goes through RemoveAllCurves instead.
    /// </summary>
    void RemoveCurves(IEnumerable<int> indices)
    {
      List<int> actual = new List<int>(indices);
      if(actual.Count > 0)
      {        
        actual.Sort();

        if(actual.Count == editInfos.Count)
        {
          RemoveAllCurves(false);
          return;
        }

        if(actual.Count > 0)
        {          
          // The flag stays set across the removals and refreshes, so any selection changes raised
          // meanwhile are ignored.
          updatingActiveCurveCombo = true;

          for(int i = actual.Count - 1; i >= 0; i--)
          {
            int index = actual[i];
            curveEditor.Curves.RemoveAt(index);
            editInfos.RemoveAt(index);
          }
          RefreshActiveCurveCombo();
          RefreshListBox();          
          updatingActiveCurveCombo = false;
        }
      }      
    }

    /// <summary>
    /// Copies the editor's active index into the combo and restyles the list to match.
    /// </summary>
    private void curveEditor_ActiveCurveChanged(object sender, Curve curve)
    {
      updatingActiveCurveCombo = true;
      int index = curveEditor.ActiveCurveIndex;
      cmbActiveCurve.SelectedIndex = index;
      UpdateListItemStates();
      updatingActiveCurveCombo = false;
    }

    private void curveEditor_CurveLockingChanged(object sender, Curve curve)
    {
      UpdateListItemStates();
    }

    /// <summary>
    /// Focus moves into the editor only when the view already holds focus, so hovering does not
    /// pull focus from other windows.
    /// </summary>
    private void curveEditor_MouseEnter(object sender, EventArgs e)
    {
      if(ContainsFocus && !curveEditor.Focused)
        curveEditor.Focus();
    }
    #endregion
  }
}
