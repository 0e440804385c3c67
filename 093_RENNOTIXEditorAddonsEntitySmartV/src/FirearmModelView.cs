/*
 * Shows a firearm frame entity as a grid with one row per slot, holding that slot's chosen model
 * and material, and rebuilds the frame's child entities when a choice is made. SetupView accepts
 * only ZLinkedEntity entities whose template path has the firearms template folder and "_Frame",
 * then queries resource metadata for names containing the firearm name and splits each name into
 * slot, model and material to fill the slot list. RebuildControls first reads the existing
 * children back into each slot's current choices, then redraws the grid. A context-menu pick
 * changes one slot, passes all children to DeleteEntities, recreates children for every slot and
 * rebuilds the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using MetaDB;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
  public class FirearmModelView : UserControl, ICustomView
  {
    /// <summary>
    /// A name paired with the resource it came from, fixed at construction.
    /// </summary>
    private class Material
    {
      private string _name;
      private string _resourceName;

      public Material(string name, string resourceName)
      {
        _name = name;
        _resourceName = resourceName;
      }

      public string Name { get { return _name; } }
      public string ResourceName { get { return _resourceName; } }
    }

    /// <summary>
    /// AddMaterial appends without checking names, so a model can list the same material name more
    /// than once.
    /// </summary>
    private class Model
    {
      private string _name;
      private string _resourceName;
      private List<Material> _materials = new List<Material>();

      public Model(string name, string resourceName)
      {
        _name = name;
        _resourceName = resourceName;
      }

      public string Name { get { return _name; } }
      public string ResourceName { get { return _resourceName; } }
      
      public void AddMaterial(string matName, string matResName)
      {
        _materials.Add(new Material(matName, matResName));
      }

      public IList<Material> Materials { get { return _materials; } }
    }

    /// <summary>
    /// One slot's found models plus its current choice; through these methods the current material
    /// is always null or one of the current model's materials.
    /// </summary>
    private class Slot
    {
      private Model _currentModel;
      private Material _currentMaterial;
      private string _name;
      private List<Model> _models = new List<Model>();

      public Slot(string name)
      {
        _name = name;
      }

      /// <summary>
      /// Returns the first model with this exact, case-sensitive name; the resource name only
      /// counts on creation, so a later call with a different resource name keeps the first one.
      /// </summary>
      public Model GetOrCreateModel(string name, string resourceName)
      {
        foreach(Model m in _models)
          if(m.Name.Equals(name))
            return m;
        Model model = new Model(name, resourceName);
        _models.Add(model);
        return model;
      }

      /// <summary>
      /// Both choices are cleared first, so an empty name or an unknown name leaves no model and no
      /// material. A match also selects the model's first material, or none if it has none.
      /// </summary>
      public void SetCurrentModel(string name)
      {
        _currentModel = null;
        _currentMaterial = null;
        if(name.Equals(""))
          return;
        foreach(Model m in _models)
        {
          if(m.Name.Equals(name))
          {
            _currentModel = m;
            _currentMaterial = m.Materials.Count > 0 ? m.Materials[0] : null;
            break;
          }
        }
      }

      /// <summary>
      /// With no model chosen this does nothing; otherwise a name not in the model's list clears
      /// the material.
      /// </summary>
      public void SetCurrentMat(string name)
      {
        if(CurrentModel == null)
          return;
        _currentMaterial = null;
        foreach (Material m in CurrentModel.Materials)
        {
          if (m.Name.Equals(name))
          {
            _currentMaterial = m;
            break;
          }
        }
      }

      public IList<Model> Models { get { return _models; } }
      public Model CurrentModel { get { return _currentModel; } }
      public Material CurrentMaterial { get { return _currentMaterial; } }
      public string Name { get { return _name; } }
    }
    
    private IContainer components;
    private System.Windows.Forms.DataGridView dataGridView;
    private System.Windows.Forms.DataGridViewTextBoxColumn SlotColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ModelColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn MaterialColumn;
    private Scene scene;
    private Entity entity;
    /// <summary>
    /// Filled by SetupView's query callback and read by every rebuild; discovery order sets the row
    /// order and the x positions of created children.
    /// </summary>
    private List<Slot> slots = new List<Slot>();

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a read-only grid with three fill-width text columns and no new-row line, anchored to
    /// all four edges.
    /// </summary>
    private void InitializeComponent()
    {
      this.dataGridView = new System.Windows.Forms.DataGridView();
      this.SlotColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ModelColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.MaterialColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
      this.SuspendLayout();
      // 
      // dataGridView
      //       
      this.dataGridView.AllowUserToAddRows = false;
      this.dataGridView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
      this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SlotColumn,
            this.ModelColumn,
            this.MaterialColumn});
      this.dataGridView.Location = new System.Drawing.Point(3, 0);
      this.dataGridView.Name = "dataGridView";
      this.dataGridView.ReadOnly = true;
      this.dataGridView.Size = new System.Drawing.Size(464, 379);
      this.dataGridView.TabIndex = 11;
      this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellContentClick);
      // 
      // SlotColumn
      // 
      this.SlotColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.SlotColumn.HeaderText = "Slot";
      this.SlotColumn.Name = "SlotColumn";
      this.SlotColumn.ReadOnly = true;
      // 
      // ModelColumn
      // 
      this.ModelColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.ModelColumn.HeaderText = "Model";
      this.ModelColumn.Name = "ModelColumn";
      this.ModelColumn.ReadOnly = true;
      // 
      // MaterialColumn
      // 
      this.MaterialColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.MaterialColumn.HeaderText = "Material";
      this.MaterialColumn.Name = "MaterialColumn";
      this.MaterialColumn.ReadOnly = true;
      // 
      // FirearmModelView
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.dataGridView);
      this.Name = "FirearmModelView";
      this.Size = new System.Drawing.Size(467, 379);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Searches by exact name. With allowCreate false an unknown name gives null, which lets
    /// UpdateModelFromCurrentEntities ignore children whose slot the query never found.
    /// </summary>
    private Slot GetSlot(string name, bool allowCreate)
    {
      foreach (Slot s in slots)
        if (s.Name.Equals(name))
          return s;
      if (allowCreate)
      {
        Slot slot = new Slot(name);
        slots.Add(slot);
        return slot;
      }
      return null;
    }

    public FirearmModelView()
    {
      InitializeComponent();
    }

    #region ICustomView Members

    /// <summary>
    /// Returns false to decline the entity, and true once the query has started.
    /// </summary>
    public bool SetupView(Scene scene, Entity entity)
    {
      // Supports entities of type ZLinkedEntity
      if (!entity.SupportedTypes.Contains("ZLinkedEntity"))
        return false;

      // Supports entity templates for firearms
      string template = entity.TypeResource.ToString();
      // This path test ignores case, while the "_Frame" test below is case-sensitive.
      if (!StringUtil.Contains(template, "_pro/items/templates/firearms/", StringComparison.OrdinalIgnoreCase))
        return false;
      if (!template.Contains("_Frame"))
        return false;

      this.scene = scene;
      this.entity = entity;
      // Takes the text from the second character up to the first "?", so "Xabc?def" gives "abc".
      // Without a "?" it takes the text up to the end.
      int queryStart = template.IndexOf("?", StringComparison.InvariantCultureIgnoreCase);
      string firearmName = template.Substring(1, (queryStart >= 0 ? queryStart : template.Length) - 1);
      string resourceNameQuery = "%" + firearmName + "%";
      List<string> typeQuery = new List<string>() { "entitytemplate", "template", "entitytype" };
      // Clearing first makes a repeated SetupView start from an empty slot list instead of merging
      // with the previous one.
      this.slots.Clear();

      var query = DisposableSingleton<MetaData2>.Instance.FindResources(resourceNameQuery, new ResourceID(firearmName), typeQuery);
      // The first delegate never sets cancelSearch to true and rebuilds the grid after each
      // collection of IDs it handles, so the rows show every result handled so far. The second
      // delegate is empty.
      MetaData2.TimedBatchQuery(query, System.TimeSpan.FromMilliseconds(100), delegate(IEnumerable<ResourceID> idCollection, out bool cancelSearch)
      {
        cancelSearch = false;

        foreach (ResourceID rID in idCollection)
        {
          string slot = null;
          string mod = null;
          string mat = null;
          SplitResourceName(rID.ToString(), out slot, out mod, out mat);
          if(slot != null)
          {
            Slot s = GetSlot(slot, true);
            if(mod != null)
            {
              // The same ID string becomes both the model's resource name, on first creation only,
              // and the material's, so a model first seen through a "_Mat" resource keeps that
              // material resource as its own.
              Model m = s.GetOrCreateModel(mod, rID.ToString());
              if(mat != null)
              {
                m.AddMaterial(mat, rID.ToString());
              }
            }
          }
        }
        RebuildControls();
      },
      delegate()
      {
      });

      return true;
    }

    /// <summary>
    /// Splits on the four markers and reads parts by position, dropping the leading part.
    /// "X_SlotA_ModelB_MatC.entitytemplate" gives "X","A","B","C": slot A, model B, material C.
    /// "X_SlotA_ModelB.entitytemplate" gives slot and model only. Fewer than three parts leave all
    /// three null.
    /// </summary>
    private void SplitResourceName(string resName, out string slotName, out string modelName, out string matName)
    {
      string[] names = resName.Split(new string[] { "_Slot", "_Model", "_Mat", ".entitytemplate" }, StringSplitOptions.RemoveEmptyEntries);
      slotName = null;
      modelName = null;
      matName = null;
      
      if (names.Length >= 3)
      {
        slotName = names[1];
        modelName = names[2];
        // The "_Mat" test keeps trailing text from being read as a material:
        // "[X_SlotA_ModelB.entitytemplate].entitytype" splits into four parts whose last is
        // "].entitytype".
        if (names.Length >= 4 && resName.Contains("_Mat"))
        {
          matName = names[3];
        }
      }
    }

    public Control Control
    {
      get { return this; }
    }

    public void OnShow()
    {
    }

    public void OnHide()
    {
    }

    /// <summary>
    /// Children are read in entity.Children order. Because SetCurrentModel resets the material, a
    /// model child read after a material child of the same slot replaces that material with the
    /// model's first one.
    /// </summary>
    private void UpdateModelFromCurrentEntities()
    {
      foreach (Entity child in entity.Children)
      {
        string slot = null;
        string mod = null;
        string mat = null;

        string resTemp = child.TypeResource.ToString();

        SplitResourceName(resTemp, out slot, out mod, out mat);

        if (slot != null)
        {
          Slot s = GetSlot(slot, false);
          if (s != null && mod != null)
          {
            s.SetCurrentModel(mod);
            if (mat != null)
            {
              s.SetCurrentMat(mat);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes the children first, then for each slot adds a model child at y 100 and a material
    /// child at y 300. x starts at 100 and grows by 450 per slot even when nothing is created, so
    /// slots sit at 100, 550, 1000.
    /// </summary>
    private void CreateEntitiesFromModel()
    {
      RENNOTIX.Editor.EntityCommands.CoreEntityCommands.DeleteEntities(entity.Scene, entity.Children);

      int x = 100;
      foreach (Slot s in slots)
      {
        if(s.CurrentModel != null)
        {
          //[assembly:/_pro/characters/templates/wardrobeitems/locks/ddlock_key_bb9.entitytemplate].entitytype;
          ResourceID rID = new ResourceID("[" + s.CurrentModel.ResourceName + "].entitytype");
          Entity child = RENNOTIX.Editor.EntityCommands.CoreEntityCommands.CreateEntity(entity, rID, "Model" + s.CurrentModel.Name, true, null);
          child.SetExtraData("GraphLocalPosition", new PointD(x, 100));

          //Make attachments
          List<EntityReference> partList = (List<EntityReference>)entity.GetPropertyValue("m_aBodyParts");
          if (partList == null)
          {
            partList = new List<EntityReference>();
          }
          partList.Add(new EntityReference(child.ID));

          entity.SetPropertyValue("m_aBodyParts", partList);
        }
        if (s.CurrentMaterial != null)
        {
          //[assembly:/_pro/characters/templates/wardrobeitems/locks/ddlock_key_bb9.entitytemplate].entitytype;
          ResourceID rID = new ResourceID("[" + s.CurrentMaterial.ResourceName + "].entitytype");
          Entity child = RENNOTIX.Editor.EntityCommands.CoreEntityCommands.CreateEntity(entity, rID, "Mat" + s.CurrentMaterial.Name, true, null);
          child.SetExtraData("GraphLocalPosition", new PointD(x, 300));

          // The link runs the other way for materials: the frame's ID goes into the material
          // child's Clients list.
          List<EntityReference> partList = (List<EntityReference>)child.GetPropertyValue("Clients");
          if (partList == null)
          {
            partList = new List<EntityReference>();
          }
          partList.Add(new EntityReference(entity.ID));

          child.SetPropertyValue("Clients", partList);
        }

        //Pos
        x += 450;
      }

      // The rebuild reads the new children back, so the grid shows what was just created.
      RebuildControls();
    }

    /// <summary>
    /// Clears and rebuilds every row. Each menu's Tag holds its Slot so the click handler can find
    /// it, and each item's Name is the key handed to SetCurrentModel or SetCurrentMat.
    /// </summary>
    public void RebuildControls()
    {
      UpdateModelFromCurrentEntities();

      this.dataGridView.SuspendLayout();
      this.dataGridView.Rows.Clear();

      foreach (Slot s in slots)
      {
        DataGridViewRow row = new DataGridViewRow();
        DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
        cell.Value = s.Name;
        row.Cells.Add(cell);

        DataGridViewTextBoxCell cell2 = new DataGridViewTextBoxCell();
        cell2.Value = (s.CurrentModel != null ? s.CurrentModel.Name : "None");
        row.Cells.Add(cell2);
        ContextMenuStrip cell2CMS = new ContextMenuStrip();
        cell2.ContextMenuStrip = cell2CMS;
        cell2CMS.Tag = s;
        cell2CMS.ItemClicked += modelContextMenuStrip_ItemClicked;
        //none
        ToolStripItem i = new ToolStripMenuItem();
        i.Text = "None";
        // An empty Name makes SetCurrentModel clear both the model and the material.
        i.Name = "";
        cell2CMS.Items.Add(i);
        //models
        foreach (Model m in s.Models)
        {
          i = new ToolStripMenuItem();
          i.Text = m.Name;
          i.Name = m.Name;
          cell2CMS.Items.Add(i);
        }

        DataGridViewTextBoxCell cell3 = new DataGridViewTextBoxCell();
        cell3.Value = (s.CurrentMaterial != null ? s.CurrentMaterial.Name : "None");
        row.Cells.Add(cell3);
        // The material cell gets a menu only when a model is chosen, and it has no "None" entry.
        if (s.CurrentModel != null)
        {
          ContextMenuStrip cell3CMS = new ContextMenuStrip();
          cell3.ContextMenuStrip = cell3CMS;
          cell3CMS.ItemClicked += matContextMenuStrip_ItemClicked;
          cell3CMS.Tag = s;
          //materials
          foreach (Material m in s.CurrentModel.Materials)
          {
            i = new ToolStripMenuItem();
            i.Text = m.Name;
            i.Name = m.Name;
            cell3CMS.Items.Add(i);
          }
        }

        this.dataGridView.Rows.Add(row);
      }

      this.dataGridView.ResumeLayout(true);
    }
    
    /// <summary>
    /// Does nothing; the grid changes only through RebuildControls.
    /// </summary>
    public void RefreshControls(bool forced)
    {
    }

    #endregion

    /// <summary>
    /// Passes the item's Name, not its Text, so "None" sends "". Any pick recreates the children of
    /// every slot, not only this one.
    /// </summary>
    void modelContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      ToolStripItem i = e.ClickedItem;
      string text = i.Name;
      ContextMenuStrip cms = sender as ContextMenuStrip;
      Slot s = cms.Tag as Slot;
      s.SetCurrentModel(text);
      CreateEntitiesFromModel();
    }

    /// <summary>
    /// Picks a material within the slot's current model and then recreates every slot's children.
    /// </summary>
    void matContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      ToolStripItem i = e.ClickedItem;
      string text = i.Name;
      ContextMenuStrip cms = sender as ContextMenuStrip;
      Slot s = cms.Tag as Slot;
      s.SetCurrentMat(text);
      CreateEntitiesFromModel();
    }

    private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
    }
  }
}
