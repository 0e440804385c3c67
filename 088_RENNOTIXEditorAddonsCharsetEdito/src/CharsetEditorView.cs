/*
 * Shows the selected charset entity as a grid. Each row is one of five fixed character slots, and
 * each column is an outfit variation; a cell names the outfit template assigned to that variation
 * entity. Selection changes update selectedEntity and rebuild the grid through UpdateView and
 * BuildCharsetTable. Clicking a cell selects and zooms to the outfit entity. A cell's context menu
 * lists linked-proxy entities and writes the chosen name as that variation's outfit. The two
 * buttons do the following: pad the charset to five characters with equal variation counts,
 * auto-match outfits by a naming pattern, and append a variation. EnsureCheckout is called before
 * each SetPropertyValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Addons.CharsetEditor
{
    public class CharsetEditorView : DockWindow
    {
        private System.ComponentModel.IContainer components = null;
        private DataGridView variationGrid;
        private System.Windows.Forms.Button fixSizeButton;
        private System.Windows.Forms.Button addVariationButton;
        /// <summary>
        /// The charset currently shown. It is null until a single entity supporting
        /// ZOutfitVariationCollection is selected, and it stays set when the selection later moves
        /// elsewhere.
        /// </summary>
        private RENNOTIX.Tools.Editor.Model.Entity selectedEntity;
        /// <summary>
        /// Resolved once in the constructor. Supplies the current scene for every entity lookup and
        /// the current document for outfit resource IDs.
        /// </summary>
        private readonly IDOMService domService;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.variationGrid = new DataGridView();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.fixSizeButton = new System.Windows.Forms.Button();
            this.addVariationButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.variationGrid)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // variationGrid
            // 
            this.variationGrid.AllowDrop = true;
            this.variationGrid.AllowUserToAddRows = false;
            this.variationGrid.AllowUserToDeleteRows = false;
            this.variationGrid.AllowUserToResizeRows = false;
            this.variationGrid.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.variationGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.variationGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.variationGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.variationGrid.Location = new System.Drawing.Point(3, 3);
            this.variationGrid.Name = "variationGrid";
            this.variationGrid.Size = new System.Drawing.Size(464, 313);
            this.variationGrid.TabIndex = 0;
            this.variationGrid.CellClick += variationGrid_CellClick;
            this.flowLayoutPanel1.Controls.Add(this.fixSizeButton);
            this.flowLayoutPanel1.Controls.Add(this.addVariationButton);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 319);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(470, 31);
            this.flowLayoutPanel1.TabIndex = 4;
            // 
            // fixSizeButton
            // 
            this.fixSizeButton.Location = new System.Drawing.Point(3, 3);
            this.fixSizeButton.Name = "fixSizeButton";
            this.fixSizeButton.Size = new System.Drawing.Size(75, 23);
            this.fixSizeButton.TabIndex = 1;
            this.fixSizeButton.Text = "Auto Assign";
            this.fixSizeButton.UseVisualStyleBackColor = true;
            this.fixSizeButton.Click += fixSizeButton_Click;
            this.addVariationButton.Location = new System.Drawing.Point(84, 3);
            this.addVariationButton.Name = "addVariationButton";
            this.addVariationButton.Size = new System.Drawing.Size(103, 23);
            this.addVariationButton.TabIndex = 2;
            this.addVariationButton.Text = "Add variation";
            this.addVariationButton.UseVisualStyleBackColor = true;
            this.addVariationButton.Click += addVariationButton_Click;
            // 
            // CharsetEditorView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.variationGrid);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "CharsetEditorView";
            this.Size = new System.Drawing.Size(470, 350);
            this.Text = "Charset Editor";
            ((System.ComponentModel.ISupportInitialize)(this.variationGrid)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        public CharsetEditorView()
        {
            // InitializeComponent must run before anything touches variationGrid. UpdateView does
            // nothing here because selectedEntity is still null.
            InitializeComponent();
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            Singleton<SelectionManager>.Instance.ActiveSelectionChanged += OnSelectionChanged;
            UpdateView();
        }

        /// <summary>
        /// The changed-types argument is ignored, and the main selection is re-read instead. Only a
        /// single selected entity whose SupportedTypes contain ZOutfitVariationCollection replaces
        /// selectedEntity. An empty or multiple selection keeps the current charset displayed.
        /// </summary>
        void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            Entity test = null;
            var selection = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
            if (selection.Count == 1)
            {
                test = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
                if (!test.SupportedTypes.Contains("ZOutfitVariationCollection"))
                    test = null;
            } 
         
            if (test != null)
            {
                // Reselecting the charset already shown does not rebuild the grid.
                if (test != selectedEntity)
                {
                    selectedEntity = test;
                    UpdateView();
                }
            }
        }

        void UpdateView()
        {
            if (selectedEntity != null)
            {
                // Only rows are cleared here. BuildCharsetTable clears and recreates the columns
                // itself.
                variationGrid.Rows.Clear();
              
                if (selectedEntity != null)
                {
                    BuildCharsetTable(selectedEntity);
                }

            }
        }

        /// <summary>
        /// Maps a slot index to a fixed character name; any index outside 0 to 4 gives "undefined".
        /// FixCharsetSize renames characters by slot index, so this order decides which character
        /// each slot holds.
        /// </summary>
        string GetCharacterName(int i)
        {
            switch (i)
            {
                case 0: return "Actor";
                case 1: return "Nude";
                case 2: return "HeroA";
                case 3: return "HeroB";
                case 4: return "HeroC";
                default:
                    return "undefined";
            }
        }

        /// <summary>
        /// The number of rows and slots, matching the five named cases in GetCharacterName.
        /// </summary>
        int GetCharacterCount()
        {
            return 5;
        }

        /// <summary>
        /// Builds a Character column followed by Var0 up to Var(max-1), where max comes from
        /// GetMaxVariationCount. For example, characters with 2 and 3 variations produce columns
        /// Character, Var0, Var1 and Var2.
        /// </summary>
        void BuildCharsetTable(Entity charset)
        {
            variationGrid.Columns.Clear();
            DataGridViewColumn column = new DataGridViewColumn();
            column.Name = "Character";
            variationGrid.Columns.Add(column);
            int maxVariation = GetMaxVariationCount(charset);
            for (int j = 0; j < maxVariation; j++)
            {
                var column2 = new DataGridViewColumn();
                column2.Name = "Var" + j;
                variationGrid.Columns.Add(column2);
            }

            var characters = (List<EntityReference>)selectedEntity.GetPropertyValue("m_aCharacters");

            // Always five rows, whatever the length of m_aCharacters. Slots past the end of the
            // list show "missing".
            for (int i = 0; i < GetCharacterCount(); i++)
            {
                var row = new DataGridViewRow();
                // The bounds test prevents indexing past the list. A reference that FindEntity
                // cannot resolve also gives null and is shown as "missing".
                var charEntity = i<characters.Count ? domService.CurrentScene.FindEntity(characters[i].entityID) : null;
                var cell = new DataGridViewTextBoxCell();
                cell.Value = charEntity != null ? charEntity.Name : "missing";
                row.Cells.Add(cell);
                if (charEntity != null)
                {
                    var variations = (List<EntityReference>)charEntity.GetPropertyValue("m_aVariations");
                    if (variations != null)
                    {
                        // A found character gets exactly as many cells as its own variation list,
                        // which may be fewer than the column count.
                        foreach (var var in variations)
                        {
                            var entity = domService.CurrentScene.FindEntity(var.entityID);
                            // A variation whose entity is not found, or whose m_Outfit is not a
                            // ResourceID, shows "none". The suffix is stripped, so
                            // "X.entitytemplate" displays as "X".
                            var res = entity != null ? entity.GetPropertyValue("m_Outfit") as ResourceID : null;
                            var localname = res != null ? res.DisplayName : "none";
                            localname = localname.Replace(".entitytemplate", "");
                            // Each variation cell gets its own context menu tagged with the
                            // variation entity, which tells ItemClicked which variation to change.
                            // The cell Tag carries the same entity for CellClick.
                            var contextMenuStrip = new ContextMenuStrip();
                            contextMenuStrip.Opening += contextMenuStrip_Opening;
                            contextMenuStrip.ItemClicked += contextMenuStrip_ItemClicked;
                            contextMenuStrip.Tag = entity;
                            var linkcell = new DataGridViewTextBoxCell();
                            linkcell.Value = localname;
                            linkcell.Tag = entity;
                            linkcell.ContextMenuStrip = contextMenuStrip;
                            row.Cells.Add(linkcell);
                        }
                    }
                }
                else
                {
                    // A missing character is padded with max "none" cells. These cells have no
                    // Tag, so clicking them selects nothing.
                    for (int j = 0; j < maxVariation; j++)
                    {
                        var cell2 = new DataGridViewTextBoxCell();
                        cell2.Value = "none";
                        row.Cells.Add(cell2);
                    }
                }
                variationGrid.Rows.Add(row);
            }
           
        }

        /// <summary>
        /// Items are rebuilt every time the menu opens. If exactly one linked proxy is selected, it
        /// is listed first with a "CURRENT: " prefix. Every linked proxy among
        /// CurrentScene.Children follows, so the selected one can appear twice. Each item's Name
        /// holds the entity name, which ItemClicked uses as the outfit name.
        /// </summary>
        void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            var cms = sender as ContextMenuStrip;
            cms.Items.Clear();
            var selection = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
            if (selection.Count == 1)
            {
               var test = selection.First();
               if (IsLinkedProxy(test))
               {
                   ToolStripItem newitem = new ToolStripMenuItem();
                   newitem.Text = "CURRENT: " + test.Name;
                   newitem.Name = test.Name;
                   cms.Items.Add(newitem);    
               }
            } 
            
            foreach (var child in domService.CurrentScene.Children)
            {
                if (IsLinkedProxy(child))
                {
                    ToolStripItem newitem = new ToolStripMenuItem();
                    newitem.Text = child.Name;
                    newitem.Name = child.Name;
                    cms.Items.Add(newitem);
                }             
            }
        }

        /// <summary>
        /// Returns true only when the entity type's SupportedTypes contain ZLinkedProxyEntity.
        /// </summary>
        bool IsLinkedProxy(Entity entity)
        {
            RENNOTIX.Tools.TypeSystem.EntityType type = entity.EntityType;
            if (type.SupportedTypes.Contains("ZLinkedProxyEntity"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// The menu's Tag is the variation entity set in BuildCharsetTable; a null Tag does
        /// nothing. A failed checkout stops before any write. Otherwise the clicked item's Name
        /// becomes the outfit and the grid is rebuilt.
        /// </summary>
        void contextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var item = e.ClickedItem;
            var cms = sender as ContextMenuStrip;
            var var = cms.Tag as Entity;
            if (var != null)
            {
               if (!EnsureCheckout(var))
                   return;
               SetOutfitResourceFromLocalName(var, item.Name);
               item.Select();
               UpdateView();
            }

        }

        bool EnsureCheckout(Entity entity)
        {
            var sour = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            // Tries to check out the resource the entity is stored in.
            var result = sour.TryCheckOutResource(entity.StoredInResource, true);
            // Any checkout state other than CheckedOut counts as failure.
            return result == CheckoutState.CheckedOut;
        }


        /// <summary>
        /// First pads m_aCharacters to five entries with new entities created under the charset.
        /// Then it names every resolved character after its slot, places it in the graph, and pads
        /// its variations to the charset-wide maximum. Last, it links outfits by name. The maximum
        /// is read before padding, so newly created characters also receive that many variations.
        /// </summary>
        void FixCharsetSize(Entity charset)
        {
            EnsureCheckout(charset);
            var maxvariation = GetMaxVariationCount(charset);

            var characters = (List<EntityReference>)charset.GetPropertyValue("m_aCharacters");
            // Example: three existing characters give missingchar = 2.
            var missingchar = GetCharacterCount() - characters.Count;

            if (missingchar > 0)
            {
                for (int i = 0; i < missingchar; i++)
                {
                    // Names come from GetCharacterName(i), counting from 0 rather than from the
                    // new slot's index. The loop below renames every resolved character by its
                    // slot anyway.
                    var name = GetCharacterName(i);
                    var newchar = new ResourceID("[modules:/hitman5.moduleinfo?ZCharsetCharacterType.class].entitytype");
                    var neweneity = CoreEntityCommands.CreateEntity(charset, newchar, name, true, null);
                    var eneity_reference = new EntityReference(neweneity.ID);
                    characters.Add(eneity_reference);
                }
                EnsureCheckout(charset);
                charset.SetPropertyValue("m_aCharacters", characters);
            }

            for (int i = 0; i < characters.Count; i++)
            {
                var charEntity = domService.CurrentScene.FindEntity(characters[i]);
                if (charEntity == null)
                    continue;
                charEntity.Name = GetCharacterName(i);
                // Slot i is placed at (100, 100*i); for example, slot 3 sits at (100, 300).
                charEntity.SetExtraData("GraphLocalPosition", new PointD(100.0d, 100*i));
                var variations = (List<EntityReference>)charEntity.GetPropertyValue("m_aVariations");
                if (variations == null)
                {
                    variations = new List<EntityReference>();
                }
                // Example: with maxvariation 3 and one existing variation, Var1 and Var2 are
                // created, each named by its new index.
                if (maxvariation > variations.Count())
                {
                    for (int j = variations.Count(); j < maxvariation; j++)
                    {
                        CreateOutfitVariationEntity(charEntity, ref variations, "Var" + j);
                    }
                    EnsureCheckout(charEntity);
                    charEntity.SetPropertyValue("m_aVariations", variations);
                }
                //try to automatically match entites
                for (int j = 0; j < variations.Count; j++)
                {
                   // Builds the expected outfit name from the charset name without "CHARSET_". For
                   // example, CHARSET_X, slot 2, variation 1 gives OUTFIT_X_HeroA_v1. Only names
                   // found in the scene are assigned, and an assignment replaces any existing
                   // m_Outfit.
                   var name = charset.Name.Replace("CHARSET_", "");
                   name = "OUTFIT_" + name + "_" + GetCharacterName(i) + "_v" + j;
                   var match = domService.CurrentScene.FindEntityByName(name);
                   if (match != null)
                   {
                       var variation = domService.CurrentScene.FindEntity(variations[j].entityID);
                       if (variation != null)
                           SetOutfitResourceFromLocalName(variation, name);
                   }
                }
            }

        }

        /// <summary>
        /// Unresolved character references and null variation lists count as zero, and an empty
        /// characters list gives 0.
        /// </summary>
        int GetMaxVariationCount(Entity charset)
        {
            var characters = (List<EntityReference>)charset.GetPropertyValue("m_aCharacters");
            var max = 0;
            foreach (var charEntRef in characters)
            {
                var charEntity = domService.CurrentScene.FindEntity(charEntRef);
                if (charEntity != null)
                {
                    var variations = (List<EntityReference>)charEntity.GetPropertyValue("m_aVariations");
                    var c = variations != null ? variations.Count : 0;                 
                    max = Math.Max(max, c);
                }              
            }
            return max;
        }

        /// <summary>
        /// Creates a variation entity under parent and appends its reference to the caller's list.
        /// Callers must write that list back to m_aVariations themselves.
        /// </summary>
        void CreateOutfitVariationEntity(Entity parent, ref List<EntityReference> variationRefs, string name)
        {
            EnsureCheckout(parent);
            var newvariation = new ResourceID("[modules:/hitman5.moduleinfo?ZOutfitVariation.class].entitytype");
            var newvariationReference = CoreEntityCommands.CreateEntity(parent, newvariation, name, true, null);
            var variationRef = new EntityReference(newvariationReference.ID);
            variationRefs.Add(variationRef);
        }

        /// <summary>
        /// The first FixCharsetSize pads m_aCharacters to at least five entries before First is
        /// taken. The new variation is added only to the first character and named by its index.
        /// The second FixCharsetSize pads the other characters to the new maximum and reruns name
        /// matching.
        /// </summary>
        void AddVariation(Entity charset)
        {
            FixCharsetSize(charset);

            var characters = (List<EntityReference>)charset.GetPropertyValue("m_aCharacters");
            var charEntRef = characters.First();
            var charEntity = domService.CurrentScene.FindEntity(charEntRef);
            if (charEntity == null)
            {
                // The message names the root of the charset's innermost type source resource as
                // the file to open.
                MessageBox.Show(string.Format("Cannot add variation to missing character. Try opening {0}.",charset.TypeResource.InnermostSourceResourceID.Root),"Error",MessageBoxButtons.OK);
                return;
            }

            var variations = (List<EntityReference>)charEntity.GetPropertyValue("m_aVariations");
            if (variations == null)
            {
                variations = new List<EntityReference>();
            }
            CreateOutfitVariationEntity(charEntity, ref variations, variations.Count.ToString());
            EnsureCheckout(charEntity);
            charEntity.SetPropertyValue("m_aVariations", variations);

            FixCharsetSize(charset);
        }

        /// <summary>
        /// Follows m_Outfit back to a scene entity by its display name without ".entitytemplate".
        /// It then selects that entity, goes to the selection and zooms to it. A null variation, an
        /// invalid resource or an unmatched name does nothing.
        /// </summary>
        void SelectOutfitEntity(Entity variation)
        {

            if (variation != null)
            {
                var res = variation.GetPropertyValue("m_Outfit") as ResourceID;
                if (res != null && res.IsValid)
                {
                    string name = res.DisplayName.Replace(".entitytemplate", "");
                    var outfitEntity = domService.CurrentScene.FindEntityByName(name);
                    if (outfitEntity != null)
                    {
                        CoreEntityCommands.SelectEntities(new[] { outfitEntity });
                        Singleton<SelectionManager>.Instance.GetMainSelectionContext().GoToSelection();
                        domService.ZoomToSelected();
                    }
                }
            }
        }

        void SetOutfitResourceFromLocalName(Entity variation, string name)
        {
            var currentdoc = domService.CurrentDocument.MainResource;
            // The resource ID always points into the current document's main resource, wherever
            // the variation itself is stored.
            var resid = new ResourceID("[" + currentdoc.ToString() + "?/" + name + ".entitytemplate].entitytemplate");
            EnsureCheckout(variation);
            variation.SetPropertyValue("m_Outfit", resid);
        }

        void fixSizeButton_Click(object sender, EventArgs e)
        {
            // Acts only while a charset is shown, then rebuilds the grid to show the created
            // entities and new names.
            if (selectedEntity != null)
            {
                FixCharsetSize(selectedEntity);
                UpdateView();
            }
        }

        void addVariationButton_Click(object sender, EventArgs e)
        {
            // Acts only while a charset is shown. The grid is rebuilt afterwards because
            // AddVariation may create entities in several characters.
            if (selectedEntity != null)
            {
                AddVariation(selectedEntity);
                UpdateView();
            }
        }

        void variationGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks arrive with index -1 and are filtered out. Cells without an entity
            // Tag, such as the name column or padding, pass null, which SelectOutfitEntity
            // ignores.
            if (e.RowIndex >= 0 && e.RowIndex < variationGrid.RowCount && e.ColumnIndex >= 0 && e.ColumnIndex < variationGrid.ColumnCount)
            {
                var cell = variationGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                var entity = cell.Tag as Entity;
                SelectOutfitEntity(entity);
            }
        }

        private FlowLayoutPanel flowLayoutPanel1;

    }
}
