/*
 * Lets an editor pick a repository record for a selected entity from a WPF grid hosted inside a
 * Windows Forms ElementHost, plus static helpers that resolve entity-reference list properties on
 * NPC actors and outfits. A subclass supplies the XAML elements through SetElements, the accepted
 * entityTypes, the records collection and the delayed filter update before the view is shown.
 * OnShow binds the repository records and takes the single main selection through SetupView and
 * SetCurrentItem; OnHide undoes both. While an entity is selected, every event of its scene
 * funnels into RefreshControlWritable, which enables or disables the grid and filter box by the
 * property-writable constraint.
 */
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using ControlWindow = System.Windows.Forms.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace RENNOTIX.Editor.Addons.EntitySmartView.CustomViews
{
  public class RepositoryRecordSelectorBase : UserControl
  {
    /// <summary>
    /// Both services come from ServiceManager.Instance in the constructor and stay null when no
    /// service manager exists at that point.
    /// </summary>
    protected IRepositoryService repository;
    protected IDOMService domService;

    /// <summary>
    /// Hosts this WPF control so it can be placed in Windows Forms UI; it is handed out through
    /// Control.
    /// </summary>
    protected readonly ElementHost elementHost = new G2ElementHost();

    /// <summary>
    /// View models mirroring repository.Records; a subclass must create it before OnShow, because
    /// BindRecords dereferences it.
    /// </summary>
    protected SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel>
      records;

    /// <summary>
    /// Set by the subclass; Filter_OnTextChanged queues an update only when it is not null.
    /// </summary>
    protected DelayedUpdate delayedUpdate;
    protected Scene currentScene;
    protected Entity selectedEntity;
    /// <summary>
    /// Replaced atomically by Filter_OnTextChanged; subclasses read it inside their view-model
    /// filter each time the filter is refreshed.
    /// </summary>
    protected string filterExpression = string.Empty;
    /// <summary>
    /// SetupView accepts an entity only if at least one of its supported types appears here, so it
    /// must be set before SetupView runs.
    /// </summary>
    protected List<string> entityTypes;
    protected Grid selectedRecordDetails;
    protected Grid invalidSelectionDetails;
    protected DataGrid recordsGrid;
    /// <summary>
    /// Name of the entity property that holds the selected record's Guid.
    /// </summary>
    protected string repositoryIdProperty = "m_RepositoryId";
    protected TextBox filterBox;

    /// <summary>
    /// Sentinel shown when the entity's id matches no repository record; SetCurrentRecordViewModel
    /// recognises it by reference, not by id.
    /// </summary>
    protected static readonly RepositoryRecordViewModel INVALID_Record =
      new RepositoryRecordViewModel(Record.Authorized.CreateRecord
          (Guid.Empty,
            new MasterRecord()
            {
              Name_ = "<empty>"
            }, ""));

    /// <summary>
    /// With no service manager the constructor returns early, leaving the services null and the
    /// host without a child.
    /// </summary>
    public RepositoryRecordSelectorBase()
    {
      IServiceManager serviceManager = ServiceManager.Instance;
      if (serviceManager == null)
        return;
      this.domService = serviceManager.GetServiceInstance<IDOMService>();
      this.repository = serviceManager.GetServiceInstance<IRepositoryService>();
      this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
      // Makes this control the host's content, so Control displays it.
      this.elementHost.Child = (UIElement) this;
    }

    /// <summary>
    /// Must be called before any selection logic, since SetCurrentRecordViewModel,
    /// SelectCurrentRecord, SetSortDirection and RefreshControlWritable use these elements.
    /// </summary>
    protected void SetElements(DataGrid recordsGrid, Grid selectedRecordDetails, Grid invalidSelectionDetails,
      TextBox filterBox)
    {
      this.selectedRecordDetails = selectedRecordDetails;
      this.invalidSelectionDetails = invalidSelectionDetails;
      this.recordsGrid = recordsGrid;
      this.filterBox = filterBox;
    }

    /// <summary>
    /// Setting DataContext to this exposes Records to XAML bindings and marks the view as bound for
    /// SelectCurrentRecord. Each handler is removed before it is added, so repeated calls from
    /// OnShow and every repository reload never stack duplicate subscriptions. SelectCurrentRecord
    /// runs last because it needs DataContext set.
    /// </summary>
    private void BindRecords()
    {
      this.DataContext = this;
      this.domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
      this.domService.CurrentDocumentChanged += OnCurrentDocumentChanged;
      this.repository.RepositoryReloaded -= OnRepositoryReloaded;
      this.repository.RepositoryReloaded += OnRepositoryReloaded;
      this.records.IsAsynchronousProcessingEnabled = false;
      this.records.Source = this.repository.Records;
      this.records.IsAsynchronousProcessingEnabled = true;
      this.SelectCurrentRecord();
    }

    /// <summary>
    /// Clearing DataContext turns SelectCurrentRecord into a no-op until the next BindRecords.
    /// </summary>
    private void UnbindRecords()
    {
      this.DataContext = null;
      this.domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
      this.repository.RepositoryReloaded -= OnRepositoryReloaded;
      this.records.IsAsynchronousProcessingEnabled = false;
      this.records.Source = (ObservableSet<Record>)null;
      this.records.IsAsynchronousProcessingEnabled = true;
    }

    /// <summary>
    /// Only detaches the scene handlers; currentScene and selectedEntity keep their old values.
    /// </summary>
    private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
    {
      this.SetCurrentScene((Scene) null);
    }

    /// <summary>
    /// A selection is taken only when exactly one entity is selected; with zero or several, the
    /// previous selectedEntity remains.
    /// </summary>
    public void OnShow()
    {
      this.BindRecords();
      IReadOnlyCollection<Entity> mainSelection = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
      if (mainSelection.Count == 1)
      {
        Entity entity = mainSelection.First<Entity>();
        this.SetupView(entity.Scene, entity);
      }
    }

    /// <summary>
    /// SetCurrentItem(null) detaches the scene handlers before the records are unbound.
    /// </summary>
    public void OnHide()
    {
      this.SetCurrentItem((Entity) null);
      this.UnbindRecords();
    }

    /// <summary>
    /// Returns false without touching the current selection when the entity shares no type with
    /// entityTypes or its id property is null; otherwise it makes the entity current and sets the
    /// controls' enabled state.
    /// </summary>
    public bool SetupView(Scene scene, Entity entity)
    {
      if (!((IEnumerable<string>) entity.SupportedTypes).Intersect<string>((IEnumerable<string>) this.entityTypes).Any<string>())
        return false;
      Guid? propertyValue = (Guid?) entity.GetPropertyValue(repositoryIdProperty);
      if (!propertyValue.HasValue)
        return false;
      this.SetCurrentItem(entity);
      this.RefreshControlWritable();
      return true;
    }

    /// <summary>
    /// Always unsubscribes from the previous scene first, so switching scenes never leaves
    /// duplicate handlers. A null argument only detaches and keeps the field pointing at the old
    /// scene; a later call unsubscribes from it again without effect. Any event added to one list
    /// must be added to the other.
    /// </summary>
    protected void SetCurrentScene(Scene scene)
    {
      if (this.currentScene != null)
      {
        this.currentScene.EntityPropertyValueChanged -= scene_EntityPropertyValueChanged;
        this.currentScene.HierarchyChanged -= scene_HierarchyChanged;
        this.currentScene.EntityRenamed -= scene_EntityRenamed;
        // Reference changes share the property-value handler.
        this.currentScene.EntityReferenceChanged -= scene_EntityPropertyValueChanged;
        this.currentScene.ExposedPropertyAdded -= scene_ExposedPropertyAdded;
        this.currentScene.ExposedPropertyRemoved -= scene_ExposedPropertyRemoved;
        this.currentScene.EntityInterfaceChanged -= scene_EntityInterfaceChanged;
        ((Entity) this.currentScene).PropertyChanged -= scene_PropertyChanged;
        this.currentScene.PropertyOverrideChanged -= scene_PropertyOverrideChanged;
        this.currentScene.PropertyEditorTypeChanged -= scene_PropertyEditorTypeChanged;
        this.currentScene.ActiveBrickChanged -= scene_ActiveBrickChanged;
      }
      if (scene == null)
        return;
      this.currentScene = scene;
      this.currentScene.EntityPropertyValueChanged += scene_EntityPropertyValueChanged;
      this.currentScene.HierarchyChanged += scene_HierarchyChanged;
      this.currentScene.EntityRenamed += scene_EntityRenamed;
      this.currentScene.EntityReferenceChanged += scene_EntityPropertyValueChanged;
      this.currentScene.ExposedPropertyAdded += scene_ExposedPropertyAdded;
      this.currentScene.ExposedPropertyRemoved += scene_ExposedPropertyRemoved;
      this.currentScene.EntityInterfaceChanged += scene_EntityInterfaceChanged;
      ((Entity) this.currentScene).PropertyChanged += scene_PropertyChanged;
      this.currentScene.PropertyOverrideChanged += scene_PropertyOverrideChanged;
      this.currentScene.PropertyEditorTypeChanged += scene_PropertyEditorTypeChanged;
      this.currentScene.ActiveBrickChanged += scene_ActiveBrickChanged;
    }

    /// <summary>
    /// This handler and each one below only recompute writability, because any of these scene
    /// changes can change whether the id property may be edited.
    /// </summary>
    private void scene_ActiveBrickChanged(BrickFile oldactivebrick, BrickFile newactivebrick)
    {
      this.RefreshControlWritable();
    }

    private void scene_PropertyEditorTypeChanged(Entity changedEntity)
    {
      this.RefreshControlWritable();
    }

    private void scene_PropertyOverrideChanged
      (Scene.PropertyOverrideChange change, BrickFile brickfile, PropertyOverride propertyoverride)
    {
      this.RefreshControlWritable();
    }

    private void scene_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.RefreshControlWritable();
    }

    private void scene_EntityInterfaceChanged(Entity changedEntity)
    {
      this.RefreshControlWritable();
    }

    private void scene_ExposedPropertyRemoved(Entity entity, string name)
    {
      this.RefreshControlWritable();
    }

    private void scene_ExposedPropertyAdded(Entity entity, string name)
    {
      this.RefreshControlWritable();
    }

    private void scene_EntityRenamed(Entity entity, string name, string oldname)
    {
      this.RefreshControlWritable();
    }

    private void scene_HierarchyChanged
      (EntitySceneData.HierarchyChangeType changetype, Entity oldparent, Entity newparent,
        IEnumerable<Entity> entities)
    {
      this.RefreshControlWritable();
    }

    private void scene_EntityPropertyValueChanged(Entity entity, string propertyname, object previousvalue)
    {
      this.RefreshControlWritable();
    }

    /// <summary>
    /// Bound from XAML through DataContext = this.
    /// </summary>
    public IEnumerable Records => (IEnumerable) this.records;

    /// <summary>
    /// A reload reattaches the collection source and reselects the current entity's record.
    /// </summary>
    private void OnRepositoryReloaded()
    {
      this.BindRecords();
    }

    /// <summary>
    /// Detaches the old scene's handlers before switching; null clears the selection and leaves the
    /// detail panels as they were. Otherwise the entity's id is looked up in the repository, and a
    /// missing record shows the invalid-selection panel.
    /// </summary>
    protected void SetCurrentItem(Entity entity)
    {
      if (this.selectedEntity != null)
        this.SetCurrentScene((Scene) null);
      this.selectedEntity = entity;
      if (this.selectedEntity == null)
        return;
      this.SetCurrentScene(entity.Scene);
      // The unboxing cast needs the property to hold a Guid; SetupView has already rejected a null
      // value.
      Guid guid = (Guid) this.selectedEntity.GetPropertyValue(this.repositoryIdProperty);
      Record record = this.repository.FindRecord(guid);
      if (record == (Record) null)
      {
        this.SetCurrentRecordViewModel(RepositoryRecordSelectorBase.INVALID_Record);
      }
      else
      {
        this.SetCurrentRecordViewModel(new RepositoryRecordViewModel(record));
      }
    }

    /// <summary>
    /// Exactly one of the two panels is visible; the details grid gets the view model as its
    /// DataContext so its bindings show that record.
    /// </summary>
    protected void SetCurrentRecordViewModel(RepositoryRecordViewModel value)
    {
      if (value == RepositoryRecordSelectorBase.INVALID_Record)
      {
        this.selectedRecordDetails.DataContext = null;
        this.selectedRecordDetails.Visibility = Visibility.Collapsed;
        this.invalidSelectionDetails.Visibility = Visibility.Visible;
      }
      else
      {
        this.selectedRecordDetails.DataContext = value;
        this.selectedRecordDetails.Visibility = Visibility.Visible;
        this.invalidSelectionDetails.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Needs recordsGrid set and at least one column, since First throws on an empty column list.
    /// The column's SortDirection only draws the arrow; the SortDescription performs the ascending
    /// sort by that column's sort path.
    /// </summary>
    protected void SetSortDirection()
    {
      DataGridColumn dataGridColumn = this.recordsGrid.Columns.First<DataGridColumn>();
      dataGridColumn.SortDirection = new ListSortDirection?(ListSortDirection.Ascending);
      this.recordsGrid.Items.SortDescriptions.Add(new SortDescription(dataGridColumn.SortMemberPath, ListSortDirection.Ascending));
    }

    /// <summary>
    /// Does nothing unless an entity is selected and the view is bound. The grid selection is
    /// cleared first, so a record id missing from the visible items leaves nothing selected;
    /// otherwise a linear scan selects and scrolls to the first matching view model.
    /// </summary>
    protected void SelectCurrentRecord()
    {
      if (this.selectedEntity == null || this.DataContext == null)
        return;
      Guid guid = (Guid) this.selectedEntity.GetPropertyValue(this.repositoryIdProperty);
      this.recordsGrid.SelectedItem = null;
      foreach (RepositoryRecordViewModel record in (IEnumerable) this.recordsGrid.ItemsSource)
      {
        Guid id = record.Id;
        // Equivalent to id == guid.
        if (!(id != guid))
        {
          this.recordsGrid.SelectedItem = record;
          this.recordsGrid.ScrollIntoView(record);
          break;
        }
      }
    }

    /// <summary>
    /// Asks the constraint system whether repositoryIdProperty is writable on the selected entity
    /// and enables or disables both the grid and the filter box to match; with no entity the
    /// controls keep their current state.
    /// </summary>
    protected void RefreshControlWritable()
    {
      if (this.selectedEntity == null)
        return;
      ConstraintResult gridWritableConstraint =
        EntityConstraints.CheckPropertyGridWritableConstraint(this.selectedEntity.SingleValue<Entity>(),
          this.repositoryIdProperty.SingleValue<string>());
      this.recordsGrid.IsEnabled = gridWritableConstraint.IsAllowed;
      this.filterBox.IsEnabled = gridWritableConstraint.IsAllowed;
    }

    /// <summary>
    /// Only resynchronises the grid selection with the entity's stored record id.
    /// </summary>
    public void RefreshControls(bool force = false)
    {
      this.SelectCurrentRecord();
    }

    protected void Filter_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      // Each keystroke stores the text and requeues the delayed update, so the filter is reapplied
      // once typing pauses.
      Interlocked.Exchange(ref this.filterExpression, ((TextBox) sender).Text);
      if (this.delayedUpdate != null)
        this.delayedUpdate.QueueUpdate();
    }

    /// <summary>
    /// The Windows Forms control that displays this view.
    /// </summary>
    public ControlWindow Control => this.elementHost;
  }

  /// <summary>
  /// Each helper reads a list-of-EntityReference property and resolves its references through the
  /// entity's scene; an absent or differently typed property yields an empty result or zero.
  /// </summary>
  public class NPCActorUtils
  {
    private const string REPOSITORY_ID_PROPERTY = "m_RepositoryId";
    private const string ITEMKEY_TYPE = "ZItemRepositoryKeyEntity";
    private const string INVENTORY_ITEM_KEYS_PROPERTY = "m_InventoryItemKeys";
    private const string AVAILABLE_OUTFIT_VARIATIONS = "m_aVariations";
    private const string AVAILABLE_CHARSETS_PROPERTY = "m_aCharSets";
    private const string OUTFIT_VARIATION_TYPE = "ZOutfitVariationCollection";
    private const string AVAILABLE_WEAPON_KEYS_PROPERTY = "m_AvailableWeaponKeys";

    /// <summary>
    /// Entity type used by CreateItemKeyEntity.
    /// </summary>
    static readonly ResourceID ITEMREPOSITORYKEY_RESOURCE =
      new ResourceID("[modules:/game.item.moduleinfo?ZItemRepositoryKeyEntity.class].entitytype");

    /// <summary>
    /// Returns an empty list for a null outfit; references that do not resolve, or that resolve to
    /// entities not supporting the outfit variation type, are dropped, and the list order is kept.
    /// </summary>
    public static IEnumerable<Entity> ExtractAvailableCharsets(Entity outfit)
    {
      List<Entity> availableOutfits = new List<Entity>();
      if (outfit == null)
        return availableOutfits;
      if (outfit.GetPropertyValue(NPCActorUtils.AVAILABLE_CHARSETS_PROPERTY) is List<EntityReference>
        availableVariations)
      {
        foreach (EntityReference entityReference in availableVariations)
        {
          Entity entity = outfit.Scene.FindEntity(entityReference.entityID);
          if (entity != null && entity.SupportsType(NPCActorUtils.OUTFIT_VARIATION_TYPE))
            availableOutfits.Add(entity);
        }
      }

      return availableOutfits;
    }

    /// <summary>
    /// Each reference is resolved to an entity, its repository id is read, and a matching record is
    /// added. Missing entities, null ids and ids without a record are skipped; SingleOrDefault
    /// throws if the repository returns more than one record for an id.
    /// </summary>
    public static IEnumerable<Record> ExtractAvailableWeapons(Entity outfit, IRepositoryService repository)
    {
      List<Record> records = new List<Record>();
      if (outfit == null)
        return (IEnumerable<Record>) records;
      if (outfit.GetPropertyValue(NPCActorUtils.AVAILABLE_WEAPON_KEYS_PROPERTY) is List<EntityReference>
        availableVariations)
      {
        foreach (EntityReference entityReference in availableVariations)
        {
          Entity entity = outfit.Scene.FindEntity(entityReference.entityID);
          if (entity != null)
          {
            Guid? propertyValue = (Guid?) entity.GetPropertyValue("m_RepositoryId");
            if (propertyValue.HasValue)
            {
              Record record = repository.FindRecords(propertyValue.Value.SingleValue<Guid>()).SingleOrDefault<Record>();
              if (!(record == (Record) null))
              {
                records.Add(record);
              }
            }
          }
        }
      }

      return (IEnumerable<Record>) records;
    }

    /// <summary>
    /// Keeps only resolved references whose entity supports the item key type, in list order.
    /// </summary>
    public static IEnumerable<Entity> GetInventoryItemKeyEntities(Entity actor)
    {
      List<Entity> itemKeys = new List<Entity>();
      if (!(actor.GetPropertyValue(NPCActorUtils.INVENTORY_ITEM_KEYS_PROPERTY) is List<EntityReference>
        inventoryItemKeys))
        return (IEnumerable<Entity>) itemKeys;
      foreach (EntityReference entityReference in inventoryItemKeys)
      {
        Entity entity = actor.Scene.FindEntity(entityReference.entityID);
        if (entity != null && entity.SupportsType(NPCActorUtils.ITEMKEY_TYPE))
          itemKeys.Add(entity);
      }

      return (IEnumerable<Entity>) itemKeys;
    }

    /// <summary>
    /// The name is "ItemKey_" plus the record's CommonName, for example "ItemKey_Crowbar", then
    /// made valid and unique among the parent's children. The new entity is created under the
    /// parent in the parent's brick file with its repository id already set to the record's ID.
    /// </summary>
    public static Entity CreateItemKeyEntity(Record itemRecord, Entity parent)
    {
      string valueOrEmptyString = itemRecord.GetStringValueOrEmptyString("CommonName");
      string name = "ItemKey_" + valueOrEmptyString;
      string validEntityName = EntityNaming.GetValidEntityName(name);
      string uniqueEntityName = EntityNaming.GetUniqueEntityName(parent, validEntityName);
      Entity entity = CoreEntityCommands.CreateEntity(parent, NPCActorUtils.ITEMREPOSITORYKEY_RESOURCE,
        uniqueEntityName,
        new Dictionary<string, object>()
        {
          {
            NPCActorUtils.REPOSITORY_ID_PROPERTY,
            (object) itemRecord.ID_
          }
        }, true, parent.ContainingBrickFile);
      return entity;
    }

    /// <summary>
    /// Shared by every CreateItemViewModels call.
    /// </summary>
    private static RepositoryRecordViewModelFactory itemModelFactory = new RepositoryRecordViewModelFactory();

    /// <summary>
    /// Keys whose id matches no record, or whose record the factory cannot turn into a view model,
    /// are skipped. Each resulting view model carries its key entity in ItemKeyEntity.
    /// </summary>
    public static IEnumerable<RepositoryRecordViewModel> CreateItemViewModels
      (IEnumerable<Entity> itemKeys, IRepositoryService repository)
    {
      List<RepositoryRecordViewModel> itemModels = new List<RepositoryRecordViewModel>();
      foreach (Entity itemKey in itemKeys)
      {
        Guid guid = (Guid) itemKey.GetPropertyValue(NPCActorUtils.REPOSITORY_ID_PROPERTY);
        Record record = repository.FindRecord(guid);
        if (!(record == (Record) null))
        {
          Result<RepositoryRecordViewModel> viewModel = NPCActorUtils.itemModelFactory.TryGetViewModel(record);
          if (!viewModel.HasFailed)
          {
            RepositoryRecordViewModel payload = viewModel.Payload;
            payload.ItemKeyEntity = itemKey;
            itemModels.Add(viewModel.Payload);
          }
        }
      }

      return (IEnumerable<RepositoryRecordViewModel>) itemModels;
    }

    /// <summary>
    /// Counts the references without resolving them, so references that do not resolve are still
    /// counted.
    /// </summary>
    public static int GetNumberOfOutfitVariations(Entity charsetEntity)
    {
      if (!(charsetEntity.GetPropertyValue(NPCActorUtils.AVAILABLE_OUTFIT_VARIATIONS) is List<EntityReference>
        availableOutfitVariations))
        return 0;
      return availableOutfitVariations.Count;
    }
  }
}
