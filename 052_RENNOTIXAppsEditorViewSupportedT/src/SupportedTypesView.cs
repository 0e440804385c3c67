/*
 * Shows a dialog that lists the types an entity supports. Each row shows whether the type is
 * exposed on the entity's parent, which entity supplies it and which entity type implements it.
 * Assigning Entity rebuilds the title and the list. Rows come first from the entity's own type,
 * expanded over each type in an aspect type list, and then from the entity's exposed-interface
 * map; when two rows share a type name, the first one is kept. The context menu enables each
 * expose or unexpose command by its constraint check, runs the entity command only after the
 * document is confirmed modifiable, and then refreshes the view. Moving the mouse shows a tooltip
 * for the cell under the cursor.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.View.SupportedTypes.Constraints;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Controls;
using System.Linq;
using System.Collections.Generic;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Apps.Editor.View.SupportedTypes
{
    /// <summary>
    /// Tags every cell with its column so the mouse handler can map a hit cell back to a column.
    /// Its order matches the column headers and the order in which AddSupportedType adds cells.
    /// </summary>
    internal enum SupportedTypesColumn
    {
        TypeName,
        ExposedOnParent,
        Entity,
        ImplementedBy
    }

    public class SupportedTypesView : Form, IKeyboardShortcutScope
    {
        private System.ComponentModel.IContainer components;
        private ListView supportedTypesListView;
        private ColumnHeader typeColumnHeader;
        private ColumnHeader implementedByColumnHeader;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem unexposeFromChildToolStripMenuItem;
        private ColumnHeader entityColumnHeader;
        private ColumnHeader exposedOnParentColumnHeader;
        private ToolTip toolTip;
        private ToolStripMenuItem exposeOnParentToolStripMenuItem;
        private ToolStripMenuItem unexposeOnParentToolStripMenuItem;
        /// <summary>
        /// Must be assigned through Entity before the view refreshes, because UpdateWindowTitle
        /// reads its Name.
        /// </summary>
        private Entity entity;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "MyTypeName",
            "Exposed?",
            "MyEntity",
            "ZSpatialEntity.class"}, -1);
            supportedTypesListView = new System.Windows.Forms.ListView();
            typeColumnHeader = new System.Windows.Forms.ColumnHeader();
            exposedOnParentColumnHeader = new System.Windows.Forms.ColumnHeader();
            entityColumnHeader = new System.Windows.Forms.ColumnHeader();
            implementedByColumnHeader = new System.Windows.Forms.ColumnHeader();
            contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            exposeOnParentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            unexposeOnParentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            unexposeFromChildToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolTip = new System.Windows.Forms.ToolTip(components);
            contextMenuStrip.SuspendLayout();
            this.SuspendLayout();

            // 
            // supportedTypesListView
            // 
            supportedTypesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.typeColumnHeader,
            this.exposedOnParentColumnHeader,
            this.entityColumnHeader,
            this.implementedByColumnHeader});
            supportedTypesListView.ContextMenuStrip = this.contextMenuStrip;
            supportedTypesListView.Dock = System.Windows.Forms.DockStyle.Fill;
            supportedTypesListView.FullRowSelect = true;
            supportedTypesListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
            supportedTypesListView.Location = new System.Drawing.Point(0, 0);
            supportedTypesListView.MultiSelect = false;
            supportedTypesListView.Name = "supportedTypesListView";
            supportedTypesListView.Size = new System.Drawing.Size(784, 439);
            supportedTypesListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            supportedTypesListView.TabIndex = 0;
            supportedTypesListView.UseCompatibleStateImageBehavior = false;
            supportedTypesListView.View = System.Windows.Forms.View.Details;
            supportedTypesListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.supportedTypesListView_MouseMove);
            // 
            // typeColumnHeader
            // 
            typeColumnHeader.Text = "Type";
            typeColumnHeader.Width = 253;
            // 
            // exposedOnParentColumnHeader
            // 
            exposedOnParentColumnHeader.Text = "Exposed on Parent";
            exposedOnParentColumnHeader.Width = 102;
            // 
            // entityColumnHeader
            // 
            entityColumnHeader.Text = "Entity";
            entityColumnHeader.Width = 212;
            // 
            // implementedByColumnHeader
            // 
            implementedByColumnHeader.Text = "Implemented by";
            implementedByColumnHeader.Width = 213;
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exposeOnParentToolStripMenuItem,
            this.unexposeOnParentToolStripMenuItem,
            this.unexposeFromChildToolStripMenuItem});
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new System.Drawing.Size(186, 92);
            contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // exposeOnParentToolStripMenuItem
            // 
            exposeOnParentToolStripMenuItem.Name = "exposeOnParentToolStripMenuItem";
            exposeOnParentToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            exposeOnParentToolStripMenuItem.Text = "Expose on Parent";
            exposeOnParentToolStripMenuItem.ToolTipText = "Add the selected type to the parent entity, making this entity implement it.";
            exposeOnParentToolStripMenuItem.Click += new System.EventHandler(this.exposeOnParentToolStripMenuItem_Click);
            // 
            // unexposeOnParentToolStripMenuItem
            // 
            unexposeOnParentToolStripMenuItem.Name = "unexposeOnParentToolStripMenuItem";
            unexposeOnParentToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            unexposeOnParentToolStripMenuItem.Text = "Unexpose on Parent";
            unexposeOnParentToolStripMenuItem.ToolTipText = "Remove the selected type so it is no longer supported by the parent entity.";
            unexposeOnParentToolStripMenuItem.Click += new System.EventHandler(this.unexposeOnParentToolStripMenuItem_Click);
            // 
            // unexposeFromChildToolStripMenuItem
            // 
            unexposeFromChildToolStripMenuItem.Name = "unexposeFromChildToolStripMenuItem";
            unexposeFromChildToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            unexposeFromChildToolStripMenuItem.Text = "Unexpose from Child";
            unexposeFromChildToolStripMenuItem.ToolTipText = "Remove the selected type so it's no longer supported by this entity.";
            unexposeFromChildToolStripMenuItem.Click += new System.EventHandler(this.unexposeFromChildToolStripMenuItem_Click);
            // 
            // SupportedTypesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 439);
            this.Controls.Add(this.supportedTypesListView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SupportedTypesView";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Supported Types";
            contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public SupportedTypesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each assignment rebuilds the whole view, so the value must be non-null.
        /// </summary>
        public Entity Entity
        {
            get { return entity; }
            set
            {
                entity = value;
                UpdateView();
            }
        }
        /// <summary>
        /// Escape closes the form and reports the key as handled; any other key is left for other
        /// scopes.
        /// </summary>
        public bool HandleShortcutKey(Keys keys)
        {
            if (keys == Keys.Escape)
            {
                Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignores the repeat count and the previous key state, so holding Escape only closes the
        /// form.
        /// </summary>
        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(Keys keys)
        {
            return false;
        }

        /// <summary>
        /// Only key-down events are requested, which matches HandleShortcutKeyUp always returning
        /// false.
        /// </summary>
        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        private void UpdateView()
        {
            UpdateWindowTitle();
            UpdateListView();
        }
        private void UpdateWindowTitle()
        {
            Text = string.Format("Supported Types for '{0}'", entity.Name);
        }
        private void UpdateListView()
        {
            // The list must be cleared first, because AddSupportedType skips names that are
            // already present; old rows would otherwise block the refreshed descriptions.
            supportedTypesListView.Items.Clear();

            AddSupportedTypes(GetSupportedTypeDescriptions(entity));

            // Sorts by item Text in ascending order, as set by the Sorting property in
            // InitializeComponent.
            supportedTypesListView.Sort();
        }

        private static IEnumerable<SupportedTypeDescription> GetSupportedTypeDescriptions(Entity entity)
        {
            // The entity's own-type rows come first. A type that is also exposed to the entity
            // therefore shows as its own row, because AddSupportedType keeps the first row for
            // each name. The result is lazy and is only evaluated when it is enumerated.
            return GetSupportedTypesFromEntityType(entity).Concat(GetTypesExposedToThis(entity));
        }

        private static IEnumerable<SupportedTypeDescription> GetSupportedTypesFromEntityType(Entity entity)
        {
            if (RENNOTIX.Tools.G2Utility.AspectUtil.IsAspectTypeResource(entity.TypeResource))
            {
                return GetSupportedTypesFromAspectedEntityType(entity);
            }
            else
            {
                return GetSupportedTypesFromNonAspectedEntityType(entity.TypeResource, entity);
            }
        }

        private static IEnumerable<SupportedTypeDescription> GetSupportedTypesFromAspectedEntityType(Entity entity)
        {
            List<ResourceID> typeList = AspectUtil.GetTypeList(entity.TypeResource, false);

            // preload types
            Singleton<EntityTypeManager>.Instance.LoadEntityTypes(new Set<ResourceID>(typeList));

            // Flattens the per-type descriptions over every type ID in the aspect list. A type
            // name supported by two aspect types yields two descriptions, and only the first
            // becomes a row.
            return from entityTypeID in typeList
            from supportedTypeDesc in GetSupportedTypesFromNonAspectedEntityType(entityTypeID, entity)
            select supportedTypeDesc;
        }

        private static IEnumerable<SupportedTypeDescription> GetSupportedTypesFromNonAspectedEntityType(ResourceID entityTypeID, Entity thisEntity)
        {
            // Yields nothing when no entity type comes back for the ID.
            EntityType entityType = LoadEntityType(entityTypeID);
            if (entityType != null)
            {
                // return supported types
                foreach (string supportedTypeName in entityType.SupportedTypes)
                {
                    // SupportedByEntityRef is always this entity. ImplementedByEntityTypeID
                    // records which type in an aspect list provides the name.
                    yield return new SupportedTypeDescription
                    {
                        TypeName = supportedTypeName,
                        IsExposedOnParent = IsExposedOnParent(supportedTypeName, thisEntity),
                        SupportedByEntityRef = thisEntity.Ref,
                        ImplementedByEntityTypeID = entityTypeID
                    };
                }
            }
        }

        /// <summary>
        /// Each map entry pairs an exposed type name with the ref of the entity that exposes it. A
        /// row is marked invalid when that entity is not found in the scene, or when it no longer
        /// lists the type. In either case ImplementedBy becomes ResourceID.Empty and an error
        /// message is set.
        /// </summary>
        private static IEnumerable<SupportedTypeDescription> GetTypesExposedToThis(Entity entity)
        {
            foreach (var exposedType in entity.EntityData.ExposedInterfaces)
            {
                string exposedTypeName = exposedType.Key;
                var exposingEntityRef = exposedType.Value;
                var exposingEntity = Scene.FindEntity(exposingEntityRef);

                bool isValid = true;
                string errorMessage = "";

                ResourceID implementedByEntityTypeID;
                if (exposingEntity != null)
                {
                    // The lookup is recursive, so it includes types exposed to the exposing entity
                    // as well. Example: C implements T and exposes it to B, and B exposes T to A.
                    // A's lookup on B finds B's row for T, which already carries C's implementing
                    // type.
                    var supportedInterfaces = GetSupportedTypeDescriptions(exposingEntity);
                    // The first match wins, following the same own-types-first order.
                    var matchingTypeDesc = supportedInterfaces.Where(supportedTypeDesc => supportedTypeDesc.TypeName == exposedTypeName).FirstOrDefault();
                    if (matchingTypeDesc != null)
                    {
                        implementedByEntityTypeID = matchingTypeDesc.ImplementedByEntityTypeID;
                    }
                    else
                    {
                        implementedByEntityTypeID = ResourceID.Empty;
                        isValid = false;
                        errorMessage = "Type is not supported";
                    }
                }
                else
                {
                    implementedByEntityTypeID = ResourceID.Empty;
                    isValid = false;
                    errorMessage = "Entity is missing";
                }
                yield return new SupportedTypeDescription
                {
                    TypeName = exposedTypeName,
                    IsExposedFromChild = true,
                    IsExposedOnParent = IsExposedOnParent(exposedTypeName, entity),
                    SupportedByEntityRef = exposingEntityRef,
                    ImplementedByEntityTypeID = implementedByEntityTypeID,
                    IsValid = isValid,
                    ErrorMessage = errorMessage
                };
            }
        }

        private void AddSupportedTypes(IEnumerable<SupportedTypeDescription> supportedTypeDescriptions)
        {
            foreach (SupportedTypeDescription desc in supportedTypeDescriptions)
            {
                AddSupportedType(desc);
            }
        }

        private void AddSupportedType(SupportedTypeDescription supportedTypeDescription)
        {
            // Item keys are the type names, so a second description with the same name is dropped.
            if (supportedTypesListView.Items.ContainsKey(supportedTypeDescription.TypeName))
            {
                // already exists
                return;
            }

            // add new item
            var typeItem = new ListViewItem
            {
                Name = supportedTypeDescription.TypeName,
                Text = supportedTypeDescription.GetTypeColumnText(),
                ForeColor = supportedTypeDescription.GetColor(),
                Tag = supportedTypeDescription
            };
            // The first cell is the item's own text. It needs a column tag as well, so that hits
            // on the Type column resolve.
            typeItem.SubItems[0].Tag = SupportedTypesColumn.TypeName;
            supportedTypesListView.Items.Add(typeItem);

            // add subitems
            AddSubItem(typeItem, supportedTypeDescription.GetExposedOnParentColumnText(), SupportedTypesColumn.ExposedOnParent);
            AddSubItem(typeItem, supportedTypeDescription.GetEntityColumnText(entity), SupportedTypesColumn.Entity);
            AddSubItem(typeItem, supportedTypeDescription.GetImplementedByColumnText(), SupportedTypesColumn.ImplementedBy);
        }

        /// <summary>
        /// Every call in this class passes a column. The mouse handler relies on this when it casts
        /// the tag.
        /// </summary>
        private static void AddSubItem(ListViewItem item, string text, object tag = null)
        {
            var subItem = item.SubItems.Add(text);
            subItem.Tag = tag;
        }

        private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // GetSelectedTypeName returns null unless exactly one row is selected, and that null
            // is passed to the checks unchanged.
            exposeOnParentToolStripMenuItem.Enabled = CanExposeOnParent(GetSelectedTypeName());
            unexposeOnParentToolStripMenuItem.Enabled = CanUnexposeOnParent(GetSelectedTypeName());
            unexposeFromChildToolStripMenuItem.Enabled = CanUnexposeFromChild(GetSelectedTypeName());
        }

        private void exposeOnParentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The constraint is checked again at click time. The modifiability step can still turn
            // the result into disallowed, showing a dialog as it does so. The command then runs on
            // the parent, with this entity as the one that supplies the type.
            var constraintResult = SupportedTypesViewConstraints.CheckExposeInterfaceOnParentConstraint(entity, GetSelectedTypeName(), null);
            constraintResult = Document.TryEnsureModifiableWithDialogOnError(constraintResult);
            if (constraintResult.IsAllowed)
            {
                CoreEntityCommands.AddExposedInterface(entity.Parent, GetSelectedTypeName(), entity);
            }

            // The view refreshes even when the change was refused, so the rows always reflect the
            // current model.
            UpdateView();
        }

        private void unexposeOnParentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var constraintResult = SupportedTypesViewConstraints.CheckUnexposeInterfaceOnParentConstraint(entity, GetSelectedTypeName(), null);
            constraintResult = Document.TryEnsureModifiableWithDialogOnError(constraintResult);
            if (constraintResult.IsAllowed)
            {
                // Clears the parent's exposed entry for this name.
                CoreEntityCommands.RemoveExposedInterface(entity.Parent, GetSelectedTypeName());
            }

            UpdateView();
        }

        private void unexposeFromChildToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var constraintResult = SupportedTypesViewConstraints.CheckUnexposeInterfaceFromChildConstraint(entity, GetSelectedTypeName(), null);
            constraintResult = Document.TryEnsureModifiableWithDialogOnError(constraintResult);
            if (constraintResult.IsAllowed)
            {
                // Removes the entry from this entity's own exposed-interface map, which is the
                // source of the GetTypesExposedToThis rows.
                CoreEntityCommands.RemoveExposedInterface(entity, GetSelectedTypeName());
            }

            UpdateView();
        }

        private bool CanExposeOnParent(string typeName)
        {
            return SupportedTypesViewConstraints.CheckExposeInterfaceOnParentConstraint(Entity, typeName, null).IsAllowed;
        }

        private bool CanUnexposeOnParent(string typeName)
        {
            return SupportedTypesViewConstraints.CheckUnexposeInterfaceOnParentConstraint(Entity, typeName, null).IsAllowed;
        }

        private bool CanUnexposeFromChild(string typeName)
        {
            return SupportedTypesViewConstraints.CheckUnexposeInterfaceFromChildConstraint(Entity, typeName, null).IsAllowed;
        }

        private string GetSelectedTypeName()
        {
            // MultiSelect is off, so this mainly catches an empty selection.
            if (!supportedTypesListView.SelectedItems.IsSingle())
            {
                return null;
            }

            // Uses Name, which holds the raw type name. Text comes from GetTypeColumnText and is
            // not used as the key.
            return supportedTypesListView.SelectedItems.Cast<ListViewItem>().First().Name;
        }

        private static bool IsExposedOnParent(string typeName, Entity thisEntity)
        {
            // Returns true only when the parent's exposed entry for the name points at this
            // entity. An entry held by another entity returns false.
            return thisEntity.Parent.GetExposedInterfaceEntity(typeName) == thisEntity.Ref;
        }

        private void supportedTypesListView_MouseMove(object sender, MouseEventArgs e)
        {
            // GetItemAt finds the row, and HitTest finds the cell. A hit cell gets its
            // column-specific tooltip, a row without a cell falls back to the item text, and an
            // empty area clears the tooltip.
            var item = supportedTypesListView.GetItemAt(e.X, e.Y);
            var hitTest = supportedTypesListView.HitTest(e.X, e.Y);

            if (item != null && hitTest.SubItem != null)
            {
                var typeDescription = (SupportedTypeDescription) item.Tag;
                // The cast relies on AddSupportedType tagging every cell with a column.
                var column = (SupportedTypesColumn) hitTest.SubItem.Tag;
                SetToolTip(typeDescription.GetToolTip(column));
            }
            else if (item != null)
            {
                SetToolTip(item.Text);
            }
            else
            {
                SetToolTip("");
            }
        }

        private void SetToolTip(string toolTipText)
        {
            if (toolTip.GetToolTip(supportedTypesListView) == toolTipText)
            {
                // don't call SetToolTip when the value hasn't changed because it causes the tooltip to flicker
                return;
            }

            toolTip.SetToolTip(supportedTypesListView, toolTipText);
        }

        private static EntityType LoadEntityType(ResourceID entityTypeID)
        {
            // Loads a one-element set and takes the first value of the result.
            return Singleton<EntityTypeManager>.Instance.LoadEntityTypes(new Set<ResourceID>(new ResourceID[] { entityTypeID })).Values.First();
        }
        /// <summary>
        /// Read again on each access, so it always reaches the current document's scene entity.
        /// </summary>
        private static Scene Scene
        {
            get { return DisposableSingleton<RENNOTIX.Tools.Editor.Workspace.Workspace>.Instance.CurrentDocument.SceneEntity; }
        }

        /// <summary>
        /// Used by the click handlers to confirm the current document is modifiable before any
        /// command runs.
        /// </summary>
        private static EntityDocument Document
        {
            get { return DisposableSingleton<RENNOTIX.Tools.Editor.Workspace.Workspace>.Instance.CurrentDocument; }
        }
    }
}
