/*
 * Builds the right-click menu of the entity property grid for one clicked property and carries out
 * the item the user picks. SetupContextMenu disposes the old items, then stores the clicked
 * property, a copy of its target entities, the property cast to EntityPropertyWrapper and the
 * current entity document in fields. It then appends groups of items whose Click handlers later
 * read those same fields, so it must run before any handler fires. Most handlers forward to
 * PropertyActions or to the owning grid control. Building stops early for properties that are not
 * EntityPropertyWrapper or whose entities or property are read-only, and cancel is set when no
 * visible non-separator item remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs;

using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;

using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;


namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// One instance serves one grid control, and its fields are overwritten on every
    /// SetupContextMenu call, so each handler acts on the property of the most recently built menu.
    /// </summary>
    internal sealed class EntityPropertyGridContextMenuHandler
    {
        /// <summary>
        /// Owning grid that performs value and property clipboard operations and reports whether
        /// pasting is possible.
        /// </summary>
        private readonly EntityPropertyGridControl control = null;


        /// <summary>
        /// Copy of the clicked property's target entities taken at menu setup; read-only checks and
        /// the wavebank handler use it.
        /// </summary>
        private List<RENNOTIX.Tools.Editor.Model.Entity> contextMenuEntities = null;

        /// <summary>
        /// Clicked property; it stays null until the first SetupContextMenu call, and every handler
        /// dereferences it.
        /// </summary>
        private IEntityPropertyWrapper contextMenuProperty = null;

        /// <summary>
        /// Same object as contextMenuProperty when it is an EntityPropertyWrapper, otherwise null;
        /// when null the override, reset, expose and editor type groups are never added.
        /// </summary>
        private EntityPropertyWrapper entityPropertyWrapper = null;

        /// <summary>
        /// Current document of the DOM service as an EntityDocument, or null when that document is
        /// of another kind; the override handlers do nothing when it is null.
        /// </summary>
        private EntityDocument document = null;



        public EntityPropertyGridContextMenuHandler(EntityPropertyGridControl control)
        {
            this.control = control;
        }


        /// <summary>
        /// Rebuilds the given strip for propertyClicked; cancel comes back true only when the full
        /// build leaves no available item other than separators.
        /// </summary>
        public void SetupContextMenu(ContextMenuStrip contextMenuStrip, IEntityPropertyWrapper propertyClicked, out bool cancel)
        {
            cancel = false;

            // The document is looked up again on every open, so override handlers act on the
            // document that was current when the menu was shown.
            var domService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IDOMService>();
            document = domService.CurrentDocument as EntityDocument;

            // Items are copied to a separate list before Clear so they can still be disposed
            // afterwards; disposing also raises Disposed on an earlier Resource item, which
            // disposes its submenu strip.
            List<ToolStripItem> menuItemsToRemove = new List<ToolStripItem>(contextMenuStrip.Items.Cast<ToolStripItem>());
            contextMenuStrip.Items.Clear();
            foreach (ToolStripItem item in menuItemsToRemove)
            {
                item.Dispose();
            }

            contextMenuProperty = propertyClicked;
            // Copying into a new list keeps the stored entities fixed even if the wrapper's
            // TargetEntities changes later.
            contextMenuEntities = new List<Entity>(contextMenuProperty.TargetEntities);
            // entity.Scene and other members of this entity are read below without a null check,
            // so a clicked property needs at least one target entity.
            Entity entity = contextMenuProperty.FirstTargetEntity;
            entityPropertyWrapper = propertyClicked as EntityPropertyWrapper;

            
            // Exact, case-sensitive match on the display name; any other label gets no wavebank
            // item.
            if (contextMenuProperty.GetDisplayName() == "WaveBank ID")
            {
                ToolStripItem editWavebankMenuItem = contextMenuStrip.Items.Add("Edit wavebank");
                editWavebankMenuItem.ToolTipText = "Open this in the wavebank editor";
                editWavebankMenuItem.Click += OnEditWaveBank;
            }

            //
            // Add context menu items for resources.
            //
            List<ResourceID> resourceIds = new List<ResourceID>();
            // Only a single ResourceID or a List<ResourceID> can feed the Resource submenu; any
            // other type leaves resourceIds empty.
            if (contextMenuProperty.PropertyType == typeof(ResourceID) || contextMenuProperty.PropertyType == typeof(List<ResourceID>))
            {
                // The value is read only when all targets share it; with mixed values valueObj is
                // null, the list stays empty and no Resource submenu is added.
                object valueObj = contextMenuProperty.SingleValue ? contextMenuProperty.Get() : null;
                if (valueObj != null)
                {
                    var resourceIdValue = valueObj as ResourceID;
                    var resourceListValue = valueObj as List<ResourceID>;
                    if (resourceIdValue != null)
                    {
                        // A single id is added after passing through AspectUtil.GetFirstType,
                        // while list elements below are added unchanged.
                        resourceIds.Add(AspectUtil.GetFirstType(resourceIdValue));
                    }
                    else if (resourceListValue != null)
                    {
                        resourceIds.AddRange(resourceListValue);
                    }
                }

                // Null or empty ids are dropped, so a list holding [a, empty, b] leaves two ids
                // and a list of only empty ids adds no submenu.
                resourceIds.RemoveAll(id => id.IsNullOrEmpty());
            }

            // Don't allow resource actions for entity properties that contain no resource ids.
            if (resourceIds.Count > 0)
            {
                // Set the selected resources for the resource action service so it can setup the context menu.
                var resourceActionsService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
                // The selection has to be set before the actions are added to the group so that
                // the service's actions refer to these resources.
                resourceActionsService.SelectedResources = resourceIds;

                // Group with no parent, shown as a submenu named "Resource".
                ActionGroup resourceActionGroup = new ActionGroup(null, "Resource") { IsSubMenu = true };
                resourceActionGroup.AddAction(resourceActionsService.ResourceActions, true);

                var resourceSubMenu = new ContextMenuStrip();
                // The actions are hosted on their own strip, which becomes the item's DropDown.
                resourceActionGroup.RegisterToolStrip(resourceSubMenu);

                var resourceMenuItem = new ToolStripMenuItem(resourceActionGroup.DisplayName, resourceActionGroup.Image)
                {
                    DropDown = resourceSubMenu
                };
                // The sub menu is not disposed together with the menu item, so dispose it
                // when the item is destroyed to prevent a memory leak.
                resourceMenuItem.Disposed += (object source, EventArgs args) =>
                {
                    // Runs when the main strip's old items are disposed at the start of the next
                    // SetupContextMenu call.
                    resourceSubMenu.Dispose();
                };
                contextMenuStrip.Items.Add(resourceMenuItem);
            }

            //
            // Add context menu items related to copying and pasting property...
            //
            {
                ToolStripItem copyItem = contextMenuStrip.Items.Add("Copy Value");
                copyItem.ToolTipText = "Copy the property value to the clipboard";
                copyItem.Click += OnCopyPropertyValue;
                // Copy is enabled only when every target holds the same value; Paste depends on
                // the control's clipboard state.
                copyItem.Enabled = CanCopy;

                ToolStripItem pasteItem = contextMenuStrip.Items.Add("Paste Value");
                pasteItem.ToolTipText = "Paste the property value from the clipboard";
                pasteItem.Click += OnPastePropertyValue;
                pasteItem.Enabled = CanPaste;
            }

            //
            // Add context menu items related to property copying and pasting.
            //
            {
                // Adding "-" to a ToolStripItemCollection inserts a separator.
                contextMenuStrip.Items.Add("-");

                ToolStripItem copyPropertiesItem = contextMenuStrip.Items.Add("Copy Properties");
                copyPropertiesItem.ToolTipText = "Select and copy properties to the clipboard";
                copyPropertiesItem.Click += OnCopyProperties;
                // CanCopyProperties is always true, so this item is always enabled.
                copyPropertiesItem.Enabled = CanCopyProperties;

                ToolStripItem pastePropertiesItem = contextMenuStrip.Items.Add("Paste Properties");
                pastePropertiesItem.ToolTipText = "Paste properties from the clipboard";
                pastePropertiesItem.Click += OnPasteProperties;
                pastePropertiesItem.Enabled = CanPasteProperties;
            }

            //
            // Add context menu items which allow modification of collections.
            //
            {
                // Any IList-typed property qualifies, including List<ResourceID>, so such a
                // property can show both the Resource submenu and Remove Duplicates.
                if (typeof(IList).IsAssignableFrom(contextMenuProperty.PropertyType))
                {
                    contextMenuStrip.Items.Add("-");

                    ToolStripItem removeDuplicatesItem = contextMenuStrip.Items.Add("Remove Duplicates");
                    removeDuplicatesItem.ToolTipText = "Remove duplicate elements in property value";
                    removeDuplicatesItem.Click += OnRemoveDuplicates;
                }
            }

            // True only for an EntityPropertyWrapper that is not special; it gates the override
            // items and later the reset and default items.
            bool isPropertyReset = (entityPropertyWrapper != null && entityPropertyWrapper.IsSpecialProperty == false);
            // True only for an EntityPropertyWrapper whose Parent is null; it gates the override
            // items and the expose group.
            bool isPropertyReadOnly = (entityPropertyWrapper != null && entityPropertyWrapper.Parent == null);

            var scene = entity.Scene;

            
            // Allow overrides and isPropertyReset to work together.

            bool isOverridden = false;
            if (isPropertyReset)
            {

                if (isPropertyReadOnly)
                {

                    isOverridden = entityPropertyWrapper.IsOverridden;
                    string propertyName = entityPropertyWrapper.Name;
                    // The entity lives in another brick file than the scene's active brick, which
                    // is the case where an override can be created.
                    bool isInactiveBrick = (entity.ContainingBrickFile != scene.ActiveBrick);

                    if (isOverridden || isInactiveBrick)
                    {
                        contextMenuStrip.Items.Add(new ToolStripSeparator());

                        // An overridden property offers Remove override only when the change
                        // constraint allows it and is otherwise left out; a non-overridden one
                        // always shows Create override, disabled with the constraint's error text
                        // as tooltip when not allowed.
                        if (isOverridden)
                        {

                            var constraintResults = PropertyOverrideConstraints.CheckChangeInActiveBrickConstraint(
                                entity,
                                propertyName,
                                null);

                            if (constraintResults.IsAllowed == true)
                            {

                                // Add 'Remove override' menu item.
                                ToolStripItem removeOverrideItem = contextMenuStrip.Items.Add("Remove override");
                                removeOverrideItem.ToolTipText = "Remove this property override.";
                                removeOverrideItem.Click += OnRemoveOverrideProperty;
                            }
                        }
                        else
                        {

                            var constraintResult = PropertyOverrideConstraints.CheckCreateInActiveBrickConstraint(
                                entity,
                                propertyName,
                                null);
                            ToolStripItem createOverrideItem = contextMenuStrip.Items.Add("Create override");
                            createOverrideItem.Enabled = constraintResult.IsAllowed;
                            createOverrideItem.ToolTipText = constraintResult.IsAllowed ? 
                                "Create a property override in the active brick." :
                                string.Format("Cannot create override:\n{0}", constraintResult.ErrorText);
                            createOverrideItem.Click += OnCreateOverrideProperty;
                        }

                    }
                }

            }
            // Items added so far stay in the menu; returning here also skips the separator cleanup
            // and the cancel check at the end.
            if (entityPropertyWrapper == null)
            {
                return;
            }
            // For an overridden property only that named property's read-only state counts,
            // otherwise the read-only state of the entities as a whole.
            if (entityPropertyWrapper.IsOverridden)
            {
                if (EntityPropertyGridUtility.ArePropertiesReadOnly(contextMenuEntities, entityPropertyWrapper.Name))
                {
                    return;
                }
            }
            else
            {
                if (EntityPropertyGridUtility.AreEntitiesReadOnly(contextMenuEntities))
                {
                    return;
                }
            }
            contextMenuStrip.Items.Add("-");

            //
            // Add context menu items which only make sense for primitives...
            //
            if (isPropertyReset == false)
            {
                return;
            }

            {
                // Only add reset property if it wasn't already added for overrides.
                if (isOverridden == false)
                {
                    ToolStripItem resetItem = contextMenuStrip.Items.Add("Reset to inherited value");
                    resetItem.ToolTipText = "Reset this property to the entity type's default value.";
                    resetItem.Click += OnResetPropertyValue;
                }

                ToolStripItem setDefaultItem = contextMenuStrip.Items.Add("Set to type default");
                setDefaultItem.ToolTipText = "Reset this property to the property type's default value.";
                setDefaultItem.Click += OnSetDefaultPropertyValue;
            }

            // Add 'Orthonormalize...' if this property is an orthonormalized matrix.
            if (contextMenuProperty.PropertyType == typeof(Matrix43))
            {
                ToolStripItem setOrthoItem = contextMenuStrip.Items.Add("Orthonormalize");
                setOrthoItem.ToolTipText = "Remove scale and skew from transformation.";
                setOrthoItem.Click += OnOrthonormalize;
            }

            //
            // Add context menu items which use the exposed property stuff...
            //
            if (isPropertyReadOnly)
            {
                contextMenuStrip.Items.Add(new ToolStripSeparator());

                if (PropertyActions.CanUnexposeProperty(contextMenuProperty))
                {
                    ToolStripItem unexposeItem = contextMenuStrip.Items.Add("Unexpose");
                    unexposeItem.ToolTipText = "Remove the link from this property to it's exposed property on the entity's parent composite.";
                    unexposeItem.Click += OnUnexposeProperty;
                }

                if (PropertyActions.CanExposeProperty(contextMenuProperty))
                {
                    ToolStripItem exposeItem = contextMenuStrip.Items.Add("Expose");
                    exposeItem.ToolTipText = "Expose to parent composite with the current name";
                    // The lambda reads the contextMenuProperty field at click time, so it uses
                    // whatever property the latest setup stored.
                    exposeItem.Click += (object sender, EventArgs eventArgs) =>
                    {
                        PropertyActions.ExposeProperty(contextMenuProperty);
                    };
                }

                if (PropertyActions.CanExposePropertyViaDialog(contextMenuProperty))
                {
                    ToolStripItem exposeAsItem = contextMenuStrip.Items.Add("Expose As...");
                    exposeAsItem.ToolTipText = "Show the expose property dialog...";
                    exposeAsItem.Click += (object sender, EventArgs eventArgs) =>
                    {
                        // The dialog gets the live TargetEntities of the property, not the copy in
                        // contextMenuEntities, and is shown modally.
                        var exposePropertyDialog = new ExposePropertyDialog(contextMenuProperty.TargetEntities, contextMenuProperty.Name);
                        exposePropertyDialog.ShowDialog();
                    };
                }

                //
                // NOTE: Implicit assumption, the context menu only supports single selections
                //       so we can just check the first property.
                //
                PropertyInfo parentProperty = entity.FindExposedProperty(propertyClicked.Name);
                if (parentProperty != null)
                {
                    // One Unexpose item is added for each alias that PropertyActions allows to
                    // unexpose; the others are skipped.
                    var aliases = entity.GetPropertyAliases(parentProperty.Name);
                    foreach (var aliasedProperty in aliases)
                    {

                        if (PropertyActions.CanUnexposeChildProperty(contextMenuProperty, aliasedProperty) == false)
                        {
                            continue;
                        }

                        // The child is looked up by ID in the scene of the first entity, and its
                        // Name is read directly for the menu text.
                        Entity childEntity = scene.FindEntity(aliasedProperty.EntityID);
                        string propertyDescription = string.Format("{0} on {1}", aliasedProperty.PropertyName, childEntity.Name);
                        string menuItemText = "Unexpose " + propertyDescription;

                        ToolStripItem unexposeAliasedItem = contextMenuStrip.Items.Add(menuItemText);
                        unexposeAliasedItem.ToolTipText = "Remove the link between this property and the given exposed property on the parent composite.";
                        // OnUnexposeChildProperty casts this Tag back to PropertyReference, so the
                        // stored alias must be of that type.
                        unexposeAliasedItem.Tag = aliasedProperty;
                        unexposeAliasedItem.Click += OnUnexposeChildProperty;
                    }
                }

                if (PropertyActions.CanRemoveExposedProperty(contextMenuProperty))
                {
                    ToolStripItem removeItem = contextMenuStrip.Items.Add("Remove");
                    removeItem.ToolTipText = "Remove this exposed property as well as any links from child entity properties to this property.";
                    removeItem.Click += OnRemoveExposedProperty;
                }
            }

            //
            // Add context menu stuff related to exposed property properties...
            //
            {
                // Separators are added unconditionally here; the UpdateSeparatorVisibility call
                // below hides the ones that turn out unneeded.
                contextMenuStrip.Items.Add(new ToolStripSeparator());

                if (PropertyActions.CanOpenExposedPropertyProperties(contextMenuProperty))
                {
                    ToolStripItem propertiesItem = contextMenuStrip.Items.Add("Properties...");
                    propertiesItem.ToolTipText = "Open a properties dialog for this exposed property.";
                    propertiesItem.Click += OnExposedPropertyProperties;
                }
            }

            //
            // Add context menu items to set/clear editor type for property.
            //
            {
                contextMenuStrip.Items.Add(new ToolStripSeparator());

                // The label reads "Change Editor Type..." when the wrapper already carries a type
                // override and "Set Editor Type..." otherwise; only then is Remove added.
                bool isEditorTypeProperty = entityPropertyWrapper is EntityTypeOverridePropertyWrapper;

                ToolStripItem setEditorTypeItem = contextMenuStrip.Items.Add(string.Format("{0} Editor Type...", isEditorTypeProperty ? "Change" : "Set"));
                setEditorTypeItem.ToolTipText = "Treat property as another type in property grid";
                setEditorTypeItem.Click += OnSetEditorType;

                if (isEditorTypeProperty)
                {
                    ToolStripItem clearEditorTypeItem = contextMenuStrip.Items.Add("Remove Editor Type");
                    clearEditorTypeItem.ToolTipText = "Remove property grid type override";
                    clearEditorTypeItem.Click += OnClearEditorType;
                }
                //
                // Remove the separators if they aren't needed.
                //
                Helpers.UpdateSeparatorVisibility(contextMenuStrip);

                // Disabled items still count as showing; only separators and unavailable items are
                // ignored.
                bool somethingShowing = contextMenuStrip.Items.Cast<ToolStripItem>().Any(menuItem => menuItem.Available && (menuItem is ToolStripSeparator) == false);
                if (somethingShowing == false)
                {
                    cancel = true;
                }
            }
        }


        private void OnCopyPropertyValue(object sender, EventArgs e)
        {
            control.CopyCurrentPropertyValue();
        }

        private void OnPastePropertyValue(object sender, EventArgs e)
        {
            control.PasteCurrentPropertyValue();
        }

        /// <summary>
        /// Matches the Copy Value enabling rule: copying needs one shared value across the targets.
        /// </summary>
        private bool CanCopy
        {
            get { return contextMenuProperty.SingleValue; }
        }

        private bool CanPaste
        {
            get { return control.CanPaste; }
        }

        /// <summary>
        /// Static and constant, so Copy Properties never depends on the clicked property.
        /// </summary>
        private static bool CanCopyProperties
        {
            get { return true; }
        }

        private void OnCopyProperties(object sender, EventArgs e)
        {
            control.CopyProperties();
        }

        private bool CanPasteProperties
        {
            get { return control.CanPasteProperties; }
        }

        private void OnPasteProperties(object sender, EventArgs e)
        {
            control.PasteProperties();
        }

        private void OnRemoveDuplicates(object sender, EventArgs e)
        {
            // RemoveDuplicates returns false when nothing was removed, and the user then gets an
            // information dialog instead of a silent no-op.
            bool didRemoveDups = AuxillaryEntityCommands.RemoveDuplicates(contextMenuProperty.TargetEntities, contextMenuProperty.Name);
            if (didRemoveDups == false)
            {
                Dialog.ShowInformation("No duplicates found.");
            }
        }

        private void OnResetPropertyValue(object sender, EventArgs e)
        {
            PropertyActions.ResetPropertyValue(contextMenuProperty);
        }

        private void OnSetDefaultPropertyValue(object sender, EventArgs e)
        {
            PropertyActions.SetDefaultPropertyValue(contextMenuProperty);
        }
        
        private void OnOrthonormalize(object sender, EventArgs e)
        {
            PropertyActions.OrthonormalizeMatrix(contextMenuProperty);
        }
        
        private void OnUnexposeProperty(object sender, EventArgs e)
        {
            PropertyActions.UnexposeProperty(contextMenuProperty);
        }

        private void OnUnexposeChildProperty(object sender, EventArgs e)
        {
            // The sender is the menu item itself, whose Tag was set to the alias when the item was
            // built.
            ToolStripItem item = sender as ToolStripItem;
            G2Debug.Assert(item != null);

            G2Debug.Assert(item.Tag is PropertyReference);
            var propertyReference = (PropertyReference)item.Tag;

            PropertyActions.UnexposeChildProperty(contextMenuProperty, propertyReference);
        }

        private void OnRemoveExposedProperty(object sender, EventArgs e)
        {
            PropertyActions.RemoveExposedProperty(contextMenuProperty);
        }

        private void OnExposedPropertyProperties(object sender, EventArgs e)
        {
            PropertyActions.OpenExposedPropertyProperties(contextMenuProperty);
        }

        /// <summary>
        /// Acts only when exactly one entity was targeted and the property value is a non-empty
        /// ResourceID; otherwise the click does nothing.
        /// </summary>
        private void OnEditWaveBank(object sender, EventArgs e)
        {
            List<Entity> entities = new List<Entity>(contextMenuEntities);

            if (entities.Count == 1)
            {
                ResourceID id = contextMenuProperty.Get() as ResourceID;

                if (id != null && id.IsEmpty == false)
                {
                    var resourceActionsService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
                    // The service selection is replaced by this single id before the named action
                    // runs, so the action sees only this wavebank.
                    resourceActionsService.SelectedResources = new ResourceID[] { id };

                    // The action is looked up by its string name in the ActionManager singleton.
                    Singleton<ActionManager>.Instance.ExecuteAction("SoundServices.EditWavebankResource");

                    return;
                }
            }
        }

        private void OnRemoveOverrideProperty(object sender, EventArgs e)
        {
            // The override is removed for the first target entity only, in the document captured
            // when the menu was built.
            if (document != null && entityPropertyWrapper != null)
            {
                Entity entity = entityPropertyWrapper.FirstTargetEntity;
                PropertyActions.RemovePropertyOverrideFromActiveBrick(document, entity, entityPropertyWrapper.Name);
            }
        }

        private void OnCreateOverrideProperty(object sender, EventArgs e)
        {
            if (document != null && entityPropertyWrapper != null)
            {
                // Like removal, creation acts on the first target entity and the document stored
                // at setup time.
                Entity entity = entityPropertyWrapper.FirstTargetEntity;
                PropertyActions.CreatePropertyOverrideInActiveBrick(document, entity, entityPropertyWrapper.Name);
            }
        }

        private void OnSetEditorType(object sender, EventArgs e)
        {
            // Passes the wrapper field, which is non-null whenever this item exists, since the
            // editor type group comes after the early return for a null wrapper.
            PropertyActions.SetEditorType(entityPropertyWrapper);
        }

        private void OnClearEditorType(object sender, EventArgs e)
        {
            // Only added when the wrapper is an EntityTypeOverridePropertyWrapper, so the clear
            // always targets an existing type override.
            PropertyActions.ClearEditorType(entityPropertyWrapper);
        }


    }
}
