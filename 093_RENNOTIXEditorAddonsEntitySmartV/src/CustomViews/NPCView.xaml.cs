/*
 * Edits how an actor entity looks and what it carries (outfit id, charset index, outfit variation
 * index, weapon index and inventory item keys), all stored as properties on that entity. SetupView
 * takes an entity that supports "ZActor", and SetActor hooks its scene and property events.
 * SetupActor then finds the outfit entity in the repository and fills the weapon, charset,
 * variation and inventory lists from it. OnShow points two filtered record collections (outfits
 * and items) at the repository and subscribes to play-mode and workspace events; OnHide undoes
 * this. Dropdown changes are written back with CoreEntityCommands.SetProperty. Scope flags stop
 * that write-back while the view refills a list and selects its entry itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.EntitySmartView.CustomViews
{
    /// <summary>
    /// Interaction logic for NPCView.xaml
    /// </summary>
    public partial class NPCView : UserControl, ICustomView
    {
        #region Fields

        #region XAML Controls

        /// <summary>
        /// Property names on the actor entity. The view reads them with GetPropertyValue and writes
        /// them with CoreEntityCommands.SetProperty, and RefreshControlsWriteable passes the same
        /// names to the writable-constraint checks.
        /// </summary>
        private const string OUTFIT_ID_PROPERTY = "m_OutfitRepositoryID";
        private const string WEAPONKEY_INDEX_PROPERTY = "m_nWeaponIndex";
        private const string OUTFIT_VARIATION_PROPERTY = "m_nOutfitVariation";
        private const string CHARSET_PROPERTY = "m_nOutfitCharset";
        private const string INVENTORY_ITEM_KEYS_PROPERTY = "m_InventoryItemKeys";
        #endregion

        /// <summary>
        /// The actor being edited, or null when none is shown; the handlers that check it return
        /// early in that case. It is set only through SetActor, which also swaps the event
        /// subscriptions.
        /// </summary>
        private Entity actor = null;
        /// <summary>
        /// The current actor's scene, kept so that UnsubscribeActorEvents detaches from the same
        /// scene SubscribeActorEvents attached to.
        /// </summary>
        private Scene scene = null;
        /// <summary>
        /// Outfit entity found by FindOutfitEntity for the actor's outfit id; null when no
        /// repository entity matches.
        /// </summary>
        private Entity outfit = null;
        private Entity charset = null;
        /// <summary>
        /// Charsets extracted from the outfit. The position of an entry here is the index written
        /// to the charset property.
        /// </summary>
        protected ObservableCollection<Entity> charsets = new ObservableCollection<Entity>();
        /// <summary>
        /// One display name per variation of the current charset, "Variation 0", "Variation 1" and
        /// so on, so a name's position equals the variation index.
        /// </summary>
        protected ObservableCollection<string> variationNames = new ObservableCollection<string>();


        /// <summary>
        /// Rebuilt from scratch by SetInventoryItems on every load, add and remove. A weapon's
        /// position in availableWeapons is the weapon index stored on the actor.
        /// </summary>
        protected ObservableCollection<RepositoryRecordViewModel> inventoryItems = new ObservableCollection<RepositoryRecordViewModel>();
        protected ObservableCollection<RepositoryRecordViewModel> availableWeapons = new ObservableCollection<RepositoryRecordViewModel>();

        /// <summary>
        /// Views over the repository records: allItems keeps records passing IsItem and outfits
        /// keeps those passing IsOutfit, and each adds a text filter on top. Their Source is set in
        /// BindRecords and cleared in UnbindRecords.
        /// </summary>
        private readonly SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel> allItems;
        private readonly SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel> outfits;

        /// <summary>
        /// Filter texts read by the view-model filter lambdas. The text-changed handlers write them
        /// with Interlocked.Exchange.
        /// </summary>
        private string outfitFilterExpression = "";
        private string itemFilterExpression = "";

        /// <summary>
        /// Each is built from one collection's RefreshViewModelFilter and a 250 ms span. Both stay
        /// null when the constructor got no service manager, which is why the filter handlers check
        /// them.
        /// </summary>
        private readonly DelayedUpdate itemDelayedUpdate;
        private readonly DelayedUpdate outfitDelayedUpdate;

        /// <summary>
        /// Used by GetAvailableWeapons to turn weapon records into view models; the two record
        /// collections get their own factories in the constructor.
        /// </summary>
        private readonly RepositoryRecordViewModelFactory itemModelFactory = new RepositoryRecordViewModelFactory();

        /// <summary>
        /// Each flag is set while the view fills a list and selects its current entry itself. The
        /// matching selection handler checks IsSet and skips writing, so a programmatic selection
        /// does not become a property change.
        /// </summary>
        private readonly ScopeFlag weaponIndexScopeFlag = new ScopeFlag();
        private readonly ScopeFlag charsetIndexScopeFlag = new ScopeFlag();
        private readonly ScopeFlag outfitVariationIndexScopeFlag = new ScopeFlag();
        /// <summary>
        /// Set during keyboard navigation in the item filter, so moving the grid selection with the
        /// arrow keys does not add an item.
        /// </summary>
        private readonly ScopeFlag itemSelectionScopeFlag = new ScopeFlag();

        protected IEngineService engineService;
        protected IRepositoryService repository;
        /// <summary>
        /// Windows Forms host that wraps this WPF control; the Control property hands it to the
        /// caller.
        /// </summary>
        protected readonly ElementHost elementHost = new G2ElementHost();

        /// <summary>
        /// Backs IsInventoryWritable. It defaults to true, and RefreshControlsWriteable sets it
        /// from the inventory-keys constraint.
        /// </summary>
        public static readonly DependencyProperty IsInventoryWriteableProperty =
            DependencyProperty.Register("IsInventoryWriteable", typeof (bool), typeof (NPCView),
                                        new FrameworkPropertyMetadata(true));

        /// <summary>
        /// FindOutfitEntity accepts an entity as an outfit only when its TypeResource equals this.
        /// </summary>
        private readonly ResourceID OUTFITDESCRIPTOR_RESOURCE =
            new ResourceID("[modules:/hitman5.moduleinfo?ZGlobalOutfitKit.class].entitytype");

        private static readonly Guid EMPTY_GUID = new Guid("00000000-0000-0000-0000-000000000000");

        #endregion

        #region Constructors

        /// <summary>
        /// With a null service manager only the XAML is loaded; the repository, engine service,
        /// collections and debouncers stay null. Otherwise it builds both filtered collections,
        /// hosts itself in elementHost and binds to itself.
        /// </summary>
        public NPCView(ToolsBase.Model.PluginServices.IServiceManager serviceManager)
        {
            InitializeComponent();

            if (serviceManager == null) { return; }

            repository = serviceManager.GetServiceInstance<IRepositoryService>();

            var itemModelFactory = new RepositoryRecordViewModelFactory();
            // The view-model filter lambda reads outfitFilterExpression each time it runs, so
            // changing the field and then calling RefreshViewModelFilter applies the new text.
            outfits = new SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel>(
                itemModelFactory,
                new FilterSetup<Record, RepositoryRecordViewModel>
                {
                    ModelFilter = RepositoryRecordViewModel.IsOutfit,
                    ViewModelFilter =
                        viewModel => RepositoryRecordViewModel.FilterOutfit(viewModel, outfitFilterExpression)
                });

            outfitDelayedUpdate = new DelayedUpdate(outfits.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));

            var itemModelFactory2 = new RepositoryRecordViewModelFactory();
            allItems = new SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel>(
                itemModelFactory2,
                new FilterSetup<Record, RepositoryRecordViewModel>
                {
                    ModelFilter = RepositoryRecordViewModel.IsItem,
                    ViewModelFilter =
                        viewModel => RepositoryRecordViewModel.Filter(viewModel, itemFilterExpression)
                });

            itemDelayedUpdate = new DelayedUpdate(allItems.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));

            elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            // Makes this control the host's content, so the Windows Forms side shows it through
            // elementHost.
            elementHost.Child = this;

            engineService = serviceManager.GetServiceInstance<IEngineService>();
            // Lets the XAML bind to the public collection properties of this control.
            DataContext = this;
        }

        #endregion

        #region ICustomView Interface

        /// <summary>
        /// Accepts an entity only if its SupportedTypes contains "ZActor". Otherwise it clears the
        /// current actor and returns false.
        /// </summary>
        public bool SetupView(Scene scene, Entity entity)
        {
            if (entity.SupportedTypes.Contains("ZActor")) 
            {
                SetActor(entity);
                return true;
            }
            else
            {
                SetActor(null);
                return false;
            }
        }

        /// <summary>
        /// Rereads the actor's properties and refills every list through SetupActor.
        /// </summary>
        public void RefreshControls(bool force = false)
        {
            SetupActor();
        }

        public System.Windows.Forms.Control Control
        {
            get { return elementHost; }
        }

        /// <summary>
        /// Records are bound first, so the outfits collection holds view models before SetupActor's
        /// SelectCurrentOutfit searches it for the current outfit.
        /// </summary>
        public void OnShow()
        {
            BindRecords();
            SubscribeToServiceEvents();
            RefreshControlsWriteable();
            SetupActor();
        }

        /// <summary>
        /// Reverses OnShow; SetActor(null) also detaches the actor and scene events.
        /// </summary>
        public void OnHide()
        {
            UnbindRecords();
            UnsubscribeServiceEvents();
            SetActor(null);
        }
        #endregion

        #region Properties

        /// <summary>
        /// 装备套装的集合列表
        /// </summary>
        public SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel> Outfits
        {
            get { return outfits; }
        }

        /// <summary>
        /// 可用的武器清单
        /// </summary>
        public ObservableCollection<RepositoryRecordViewModel> AvailableWeapons
        {
            get { return availableWeapons; }
        }

        /// <summary>
        /// CharSet的种类
        /// </summary>
        public ObservableCollection<Entity> Charsets
        {
            get { return charsets; }
        }

        public ObservableCollection<string> OutfitVariations
        {
            get { return variationNames; }
        }

        /// <summary>
        /// 在交互列表里显示的物品
        /// </summary>
        public ObservableCollection<RepositoryRecordViewModel> InventoryItems
        {
            get { return inventoryItems; }
        }

        /// <summary>
        /// 所有可用的物品列表
        /// </summary>
        public ObservableCollection<RepositoryRecordViewModel> AllItems
        {
            get { return allItems; }
        }

        /// <summary>
        /// CLR wrapper for IsInventoryWriteableProperty.
        /// </summary>
        public object IsInventoryWritable
        {
            get { return GetValue(IsInventoryWriteableProperty); }
            set { SetValue(IsInventoryWriteableProperty, value); }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Both collections get the same record set, and each applies its own model filter to it.
        /// </summary>
        private void BindRecords()
        {
            allItems.Source = repository.Records;
            outfits.Source = repository.Records;
        }

        private void UnbindRecords()
        {
            allItems.Source = null;
            outfits.Source = null;
        }

        private void SubscribeToServiceEvents()
        {
            engineService.PlayModeChanged += OnPlayModeChanged;
            Workspace.Instance.FileChanged += OnWorkspaceFileChanged;
        }

        private void UnsubscribeServiceEvents()
        {
            engineService.PlayModeChanged -= OnPlayModeChanged;
            Workspace.Instance.FileChanged -= OnWorkspaceFileChanged;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// A play-mode change can change which controls may be edited, so their enabled states are
        /// recomputed.
        /// </summary>
        private void OnPlayModeChanged(EditorPlayMode currentplaymode, EditorPlayMode oldplaymode)
        {
            RefreshControlsWriteable();
        }

        /// <summary>
        /// Ignored while no actor is set. Only an IsReadOnly change on a non-null file triggers a
        /// recompute.
        /// </summary>
        private void OnWorkspaceFileChanged(EntityDocument sender, EntityFile brick, string propertyName)
        {
            if (actor == null) { return; }

            if ((propertyName == "IsReadOnly") && (brick != null))
            {
                RefreshControlsWriteable();
            }
        }

        #endregion

        #region Load Actor

        /// <summary>
        /// Each control is enabled only when the play mode is Stopped and the writable-constraint
        /// check for its property allows it. The charset, variation and weapon dropdowns also need
        /// more than one entry, so an outfit with a single charset leaves the charset dropdown
        /// disabled.
        /// </summary>
        private void RefreshControlsWriteable()
        {
            if (actor == null)
            {
                return;
            }

            // True only when the editor play mode is Stopped.
            var isPlayMode = (engineService.PlayMode == EditorPlayMode.Stopped);

            ConstraintResult constraintResult =
                EntityConstraints.CheckPropertyGridWritableConstraint(actor.SingleValue(), OUTFIT_ID_PROPERTY.SingleValue());

            OutfitDropDown.IsEnabled = (isPlayMode && !constraintResult.CheckFailed && constraintResult.IsAllowed);

            constraintResult = EntityConstraints.CheckPropertyGridWritableConstraint(actor.SingleValue(), CHARSET_PROPERTY.SingleValue());

            CharsetDropDown.IsEnabled = isPlayMode && (charsets.Count > 1) && !constraintResult.CheckFailed &&
                                        constraintResult.IsAllowed;

            constraintResult = EntityConstraints.CheckPropertyGridWritableConstraint(actor.SingleValue(),
                                                                                     OUTFIT_VARIATION_PROPERTY.SingleValue());
            OutfitVariationDropDown.IsEnabled = isPlayMode && (variationNames.Count > 1) && !constraintResult.CheckFailed &&
                                                constraintResult.IsAllowed;

            constraintResult = EntityConstraints.CheckPropertyGridWritableConstraint(actor.SingleValue(),
                                                                                     WEAPONKEY_INDEX_PROPERTY.SingleValue());
            WeaponSelectionDropDown.IsEnabled = isPlayMode &&
                                                (AvailableWeapons.Count > 1) && constraintResult.IsAllowed;

            constraintResult = EntityConstraints.CheckPropertyGridWritableConstraint(actor.SingleValue(),
                                                                                     INVENTORY_ITEM_KEYS_PROPERTY.SingleValue());

            AddInventoryItemButton.IsEnabled = isPlayMode && !constraintResult.CheckFailed && constraintResult.IsAllowed;

            // Reuses the inventory-keys constraint result, so the add button and
            // IsInventoryWritable always agree.
            IsInventoryWritable = isPlayMode && !constraintResult.CheckFailed && constraintResult.IsAllowed;
        }

        /// <summary>
        /// Finds the item-key entities on the actor, turns them into view models through the
        /// repository and replaces the whole list with them.
        /// </summary>
        private void SetInventoryItems(Entity actor)
        {
            inventoryItems.Clear();

            IEnumerable<Entity> inventoryItemKeys = NPCActorUtils.GetInventoryItemKeyEntities(actor);
            IEnumerable<RepositoryRecordViewModel> items = NPCActorUtils.CreateItemViewModels(inventoryItemKeys, repository);

            inventoryItems.AddRange(items);
        }

        /// <summary>
        /// A null id or EMPTY_GUID clears the dropdown selection first. Every outfit view model
        /// whose Id matches is then assigned in turn, so with several matches the last one stays
        /// selected.
        /// </summary>
        private void SelectCurrentOutfit(Guid? outfitId)
        {
            if ((outfitId == null) || (outfitId.Value == EMPTY_GUID))
            {
                OutfitDropDown.ClearSelectedItem();
            }

            IEnumerable<RepositoryRecordViewModel> outfitViewModels = outfits.Where(outfit => (outfit.Id == (outfitId.Value)));

            foreach (RepositoryRecordViewModel viewModel in outfitViewModels)
            {
                OutfitDropDown.SelectedItem = viewModel;
            }
        }

        /// <summary>
        /// Passing the current actor again does nothing, which avoids subscribing twice. The old
        /// actor is detached before being replaced, and the cached outfit is reset. A null entity
        /// clears the scene and stops; otherwise the scene is taken from the actor, then the lists
        /// are filled, events attached and enabled states refreshed.
        /// </summary>
        private void SetActor(Entity entity)
        {
            if (actor == entity)
            {
                return;
            }

            if (actor != null)
            {
                UnsubscribeActorEvents(actor);
            }

            actor = entity;
            outfit = null;

            if (actor == null)
            {
                scene = null;
                return;
            }

            scene = actor.Scene;

            SetupActor();
            SubscribeActorEvents(actor);
            RefreshControlsWriteable();
        }

        /// <summary>
        /// If the outfit id property is null, the lists are left as they are. The outfit entity is
        /// looked up first because the weapons and charsets are read from it. SetCharsets in turn
        /// fills the variations through SetCurrentCharset.
        /// </summary>
        private void SetupActor()
        {
            var outfitId = (Guid?)actor.GetPropertyValue(OUTFIT_ID_PROPERTY);

            if (outfitId == null)
            {
                return;
            }

            outfit = FindOutfitEntity(outfitId.Value);

            SelectCurrentOutfit(outfitId);
            SetAvailableWeapons(outfit);
            SetCharsets(outfit);
            SetInventoryItems(actor);
            RefreshControlsWriteable();
        }

        /// <summary>
        /// Uses the scene field set in SetActor. An active-brick change only recomputes enabled
        /// states, while any actor property change reloads everything.
        /// </summary>
        private void SubscribeActorEvents(Entity actor)
        {
            scene.ActiveBrickChanged += ActiveBrickChanged;
            actor.EntityPropertyChanged += OnEntityPropertyChanged;
        }

        private void UnsubscribeActorEvents(Entity actor)
        {
            scene.ActiveBrickChanged -= ActiveBrickChanged;
            actor.EntityPropertyChanged -= OnEntityPropertyChanged;
        }

        /// <summary>
        /// Any property change, whatever its name, reloads all lists. This includes changes the
        /// view writes itself.
        /// </summary>
        private void OnEntityPropertyChanged(Entity entity, string propertyname, object previousvalue)
        {
            SetupActor();
        }

        private void ActiveBrickChanged(BrickFile oldactivebrick, BrickFile newactivebrick)
        {
            RefreshControlsWriteable();
        }

        /// <summary>
        /// The charset flag stays set across the clear, the refill and the selection of the stored
        /// index, including the variation refill that SetCurrentCharset triggers. This keeps
        /// OnCharsetSelectionChanged from writing an index while the list changes.
        /// </summary>
        private void SetCharsets(Entity outfit)
        {
            using (charsetIndexScopeFlag.Set())
            {
                charsets.Clear();

                charsets.AddRange(NPCActorUtils.ExtractAvailableCharsets(outfit));

                SetCurrentCharset(GetCharsetIndex(actor));
            }
        }

        /// <summary>
        /// Changes only the view; the property is not written here. A null index leaves the
        /// selection and the variations untouched. An index past the end falls back to 0: a stored
        /// 3 with two charsets selects charset 0.
        /// </summary>
        private void SetCurrentCharset(int? charsetIndex)
        {
            if (charsets.Count <= 0) { return; }

            if (charsetIndex.HasValue)
            {
                if ((charsetIndex >= charsets.Count) && (charsetIndex != null))
                {
                    charsetIndex = 0;
                }

                CharsetDropDown.SelectedIndex = charsetIndex.Value;
                charset = charsets[charsetIndex.Value];

                SetOutfitVariations(charset);
            }
        }

        /// <summary>
        /// A charset with 3 variations gives "Variation 0", "Variation 1" and "Variation 2". The
        /// builder is cleared after each name so the names do not run together.
        /// </summary>
        private void SetOutfitVariations(Entity charsetEntity)
        {
            using (outfitVariationIndexScopeFlag.Set())
            {
                var sb = new StringBuilder();

                variationNames.Clear();

                int numberOfOutfitVariations = NPCActorUtils.GetNumberOfOutfitVariations(charsetEntity);

                for (int index = 0; index < numberOfOutfitVariations; index++)
                {
                    sb.AppendFormat("Variation {0}", index);

                    variationNames.Add(sb.ToString());
                    sb.Clear();
                }

                SetCurrentOutfitVariation(GetOutfitVariationIndex(actor));
            }
        }

        /// <summary>
        /// The enabled state is set from the variation count before the early return. The return
        /// depends on the charset count, not the variation count. An out-of-range index falls back
        /// to 0: index 2 with two variations selects "Variation 0".
        /// </summary>
        private void SetCurrentOutfitVariation(int? outfitVariationIndex)
        {
            OutfitVariationDropDown.IsEnabled = variationNames.Count > 1;
            if (charsets.Count <= 0) { return; }

            // Valid outfit variation value ??
            if (outfitVariationIndex.HasValue)
            {
                if ((outfitVariationIndex >= variationNames.Count) && (outfitVariationIndex != null))
                {
                    outfitVariationIndex = 0;
                }

                OutfitVariationDropDown.SelectedIndex = outfitVariationIndex.Value;
            }
        }

        /// <summary>
        /// Walks the repository entities in the current scene and the repository ids of each. It
        /// returns the first entity that has the requested id and the outfit descriptor type. It
        /// returns null when none match, including when the id matches but the type differs.
        /// </summary>
        private Entity FindOutfitEntity(Guid outfitId)
        {
            foreach (Entity entity in repository.RepositoryEntitiesOnCurrentScene)
            {
                foreach (Guid entityOutfitId in repository.FindRepositoryIds(entity))
                {
                    if (entityOutfitId == outfitId)
                    {
                        if (entity.TypeResource == OUTFITDESCRIPTOR_RESOURCE)
                        {
                            return entity;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs under the weapon flag so the refill does not trigger a write-back. The enabled
        /// state set here is recomputed later by RefreshControlsWriteable.
        /// </summary>
        private void SetAvailableWeapons(Entity outfit)
        {
            using (weaponIndexScopeFlag.Set())
            {
                availableWeapons.Clear();
                availableWeapons.AddRange(GetAvailableWeapons(outfit));
                WeaponSelectionDropDown.IsEnabled = availableWeapons.Count > 1;

                SetSelectedWeapon(GetWeaponIndex(actor));
            }
        }

        /// <summary>
        /// An index past the end falls back to the first weapon: index 5 with 3 weapons selects
        /// availableWeapons[0]. Nothing happens with an empty list or a null index.
        /// </summary>
        private void SetSelectedWeapon(int? weaponIndex)
        {
            if (availableWeapons.Count <= 0) { return; }

            if (weaponIndex.HasValue)
            {
                if ((weaponIndex >= availableWeapons.Count) && (weaponIndex != null))
                {
                    weaponIndex = 0;
                }

                WeaponSelectionDropDown.SelectedItem = availableWeapons[weaponIndex.Value];
            }
        }

        /// <summary>
        /// Records for which the factory cannot make a view model are dropped. Positions are
        /// therefore counted among the successful ones only, and those positions are what the
        /// weapon index refers to.
        /// </summary>
        private IEnumerable<RepositoryRecordViewModel> GetAvailableWeapons(Entity outfit)
        {
            var weapons = new List<RepositoryRecordViewModel>();

            IEnumerable<Record> weaponsFound = NPCActorUtils.ExtractAvailableWeapons(outfit, repository);

            foreach (Record record in weaponsFound)
            {
                Result<RepositoryRecordViewModel> recordViewModel = itemModelFactory.TryGetViewModel(record);

                if (!recordViewModel.HasFailed)
                {
                    weapons.Add(recordViewModel.Payload);
                }
            }

            return weapons;
        }

        #endregion

        #region Actor Look 

        /// <summary>
        /// Each getter casts the stored property value to int?.
        /// </summary>
        private int? GetWeaponIndex(Entity actor)
        {
            return (int?) actor.GetPropertyValue(WEAPONKEY_INDEX_PROPERTY);
        }

        private int? GetCharsetIndex(Entity actor)
        {
            return (int?) actor.GetPropertyValue(CHARSET_PROPERTY);
        }

        private int? GetOutfitVariationIndex(Entity actor)
        {
            return (int?) actor.GetPropertyValue(OUTFIT_VARIATION_PROPERTY);
        }

        #endregion

        #region Outfit Filtering

        /// <summary>
        /// No selection maps to Guid.Empty. Nothing happens if the new id equals the stored one,
        /// which also covers selections made by SelectCurrentOutfit. Weapons and charsets are
        /// refilled for the new outfit before any write, so the range checks below use the new
        /// outfit's counts.
        /// </summary>
        private void OnOutfitSelectionChanged(object sender)
        {
            if (actor == null) { return; }

            var dataGridDropDown = sender as DataGridComboBox;

            if (dataGridDropDown == null) { return; }

            var outfitViewModel = dataGridDropDown.SelectedItem as RepositoryRecordViewModel;

            Guid newOutfitId = Guid.Empty;

            if (outfitViewModel != null)
            {
                newOutfitId = outfitViewModel.Id;
            }

            var currentOutfitId = (Guid) actor.GetPropertyValue(OUTFIT_ID_PROPERTY);

            if (currentOutfitId == newOutfitId) { return; }

            outfit = FindOutfitEntity(newOutfitId);
            SetAvailableWeapons(outfit);
            SetCharsets(outfit);

            // The outfit id and any index resets are grouped in one composite command and
            // committed together.
            using (var compositeCommand = new CompositeCommandScope("Setting outfit on actor"))
            {
                CoreEntityCommands.SetProperty(actor, OUTFIT_ID_PROPERTY, newOutfitId);

                if (charsets.Count >= 1)
                {
                    int? charsetIndex = GetCharsetIndex(actor);

                    // A stored charset index the new outfit does not have is reset to 0 in both
                    // the property and the view. For example, index 2 becomes 0 when the new
                    // outfit has two charsets.
                    if ((charsetIndex >= charsets.Count) && (charsetIndex != null))
                    {
                        // sets charset to first available
                        CoreEntityCommands.SetProperty(actor, CHARSET_PROPERTY, 0);
                        SetCurrentCharset(0);
                    }
                }

                // OutfitVariations already holds the variations of the charset selected by
                // SetCharsets above.
                int? outfitVariationIndex = GetOutfitVariationIndex(actor);

                if (outfitVariationIndex >= OutfitVariations.Count && (outfitVariationIndex != null))
                {
                    // sets variation to first available
                    CoreEntityCommands.SetProperty(actor, OUTFIT_VARIATION_PROPERTY, 0);
                    SetCurrentOutfitVariation(0);
                }

                compositeCommand.Commit();
            }

            // After the commit, the weapon and charset dropdowns are selected again from the
            // stored properties so they show the values actually written.
            SetSelectedWeapon(GetWeaponIndex(actor));
            SetCurrentCharset(GetCharsetIndex(actor));
            
            RefreshControlsWriteable();
        }

        /// <summary>
        /// Ignored while no actor is set. The text is stored before the update is queued, so the
        /// refresh reads the latest text when it runs.
        /// </summary>
        private void OnOutfitFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            if (actor == null) { return; }

            Interlocked.Exchange(ref outfitFilterExpression, ((TextBox) sender).Text);

            if (outfitDelayedUpdate != null)
            {
                outfitDelayedUpdate.QueueUpdate();
            }
        }

        #endregion

        #region Inventory Filtering

        /// <summary>
        /// Same pattern as the outfit filter, for the item popup's list.
        /// </summary>
        private void OnItemFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            if (actor == null) { return; }

            Interlocked.Exchange(ref itemFilterExpression, ((TextBox) sender).Text);

            if (itemDelayedUpdate != null)
            {
                itemDelayedUpdate.QueueUpdate();
            }
        }
        #endregion

        #region Change Appearance

        /// <summary>
        /// Maps the selected entity to its position in charsets and writes that position only when
        /// it differs from the stored index and no refill is running.
        /// </summary>
        private void OnCharsetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var selectedEntity = comboBox.SelectedItem as Entity;

            if (selectedEntity == null)
            {
                return;
            }

            int newCharsetIndex = charsets.IndexOf(selectedEntity);
            var currentCharset = (int) actor.GetPropertyValue(CHARSET_PROPERTY);

            if(charsetIndexScopeFlag.IsSet) { return; }

            if (currentCharset != newCharsetIndex)
            {
                CoreEntityCommands.SetProperty(actor, CHARSET_PROPERTY, newCharsetIndex);
            }
        }

        /// <summary>
        /// The selected name's position in variationNames is the variation index, so "Variation 1"
        /// writes 1.
        /// </summary>
        private void OnOutfitVariationChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var selectedItem = comboBox.SelectedItem as string;

            if (selectedItem == null)
            {
                return;
            }

            int newOufitVariationIndex = variationNames.IndexOf(selectedItem);
            var currentOufitVariation = (int) actor.GetPropertyValue(OUTFIT_VARIATION_PROPERTY);

            if(outfitVariationIndexScopeFlag.IsSet) { return; }
            if (currentOufitVariation == newOufitVariationIndex) { return; }

            CoreEntityCommands.SetProperty(actor, OUTFIT_VARIATION_PROPERTY, newOufitVariationIndex);
        }

        #endregion

        #region Weapon Selection

        /// <summary>
        /// A selection that is not in the list, including none, maps to index 0 through
        /// GetAvailableWeaponIndex. Writes are skipped during a refill and when the index is
        /// unchanged.
        /// </summary>
        private void OnWeaponSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            if (actor == null) { return; }

            var comboBox = sender as ComboBox;

            if (comboBox == null)
            {
                return;
            }

            var selectedItem = comboBox.SelectedItem as RepositoryRecordViewModel;
            int newWeaponIndex = GetAvailableWeaponIndex(selectedItem);
            var currentWeaponIndex = (int) actor.GetPropertyValue(WEAPONKEY_INDEX_PROPERTY);

            if(weaponIndexScopeFlag.IsSet) { return; }
            if (currentWeaponIndex == newWeaponIndex) { return; }

            CoreEntityCommands.SetProperty(actor, WEAPONKEY_INDEX_PROPERTY, newWeaponIndex);
        }

        /// <summary>
        /// Compares entries with ==. Returns 0 when nothing matches, the same value as the first
        /// weapon.
        /// </summary>
        private int GetAvailableWeaponIndex(RepositoryRecordViewModel record)
        {
            for (int index = 0; index < availableWeapons.Count(); index++)
            {
                if (availableWeapons[index] == record)
                {
                    return index;
                }
            }

            return 0;
        }

        #endregion

        #region Inventory

        /// <summary>
        /// The remove button's DataContext is the view model of its inventory row.
        /// </summary>
        private void OnRemoveItem(object sender, RoutedEventArgs e)
        {
            var itemViewModel = ((FrameworkElement) sender).DataContext as RepositoryRecordViewModel;

            if (itemViewModel != null)
            {
                RemoveItemFromInventory(itemViewModel);
            }
        }

        /// <summary>
        /// Deletes the item-key entity only when it is a direct child of the actor. The list is
        /// rebuilt in either case.
        /// </summary>
        private void RemoveItemFromInventory(RepositoryRecordViewModel itemToRemove)
        {
            if (itemToRemove.ItemKeyEntity.Parent == actor)
            {
                CoreEntityCommands.DeleteEntity(itemToRemove.ItemKeyEntity);
            }

            SetInventoryItems(actor);
        }

        /// <summary>
        /// A row click adds that item and closes the popup. Clearing the grid selection afterwards
        /// raises this again with a null item, which then only closes the popup.
        /// </summary>
        private void OnItemSelectionDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (itemSelectionScopeFlag.IsSet) { return; }

            if (InventoryItemDataGrid.SelectedItem != null)
            {
                AddNewItemToInventory(InventoryItemDataGrid.SelectedItem as RepositoryRecordViewModel);
            }

            ItemSelectionPopup.IsOpen = false;
        }

        /// <summary>
        /// Creates an item-key entity for the record under the actor, then appends a reference to
        /// its ID to the item-keys list. Commits only if commands were recorded. Afterwards the
        /// inventory is rebuilt and the grid selection cleared for the next pick.
        /// </summary>
        private void AddNewItemToInventory(RepositoryRecordViewModel item)
        {
            if (item != null)
            {
                using (var compositeCommand = new CompositeCommandScope("adding item to actor inventory"))
                {
                    var record = item.Record;

                    Entity itemKeyEntity = NPCActorUtils.CreateItemKeyEntity(record, actor);

                    var propertyValue = actor.GetPropertyValue(INVENTORY_ITEM_KEYS_PROPERTY) as List<EntityReference>;

                    if (propertyValue != null)
                    {
                        // A new list is built instead of adding to propertyValue, so the list held
                        // by the actor changes only through SetProperty.
                        var newEntityReferences = new List<EntityReference>(propertyValue);
                        newEntityReferences.Add(new EntityReference(itemKeyEntity.ID));

                        CoreEntityCommands.SetProperty(actor, INVENTORY_ITEM_KEYS_PROPERTY,
                                                       new List<EntityReference>(newEntityReferences));
                    }
                 
                    compositeCommand.CommitIfNonEmpty();
                }
            }

            SetInventoryItems(actor);
            InventoryItemDataGrid.SelectedItem = null;
        }

        /// <summary>
        /// Focusing the filter box routes typing and arrow keys to OnItemFilterPreviewKeyDown.
        /// </summary>
        private void OnAddItemButtonClicked(object sender, RoutedEventArgs e)
        {
            ItemSelectionPopup.IsOpen = true;
            ItemFilter.Focus();
        }

        /// <summary>
        /// The whole switch runs under itemSelectionScopeFlag, so grid selection changes made by
        /// the arrow keys do not add items. Up and Down are marked handled so the text box does not
        /// act on them as well.
        /// </summary>
        private void OnItemFilterPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            using (itemSelectionScopeFlag.Set())
            {
                switch (keyEventArgs.Key)
                {
                    case Key.Up:
                        DataGridKeyboardNavigation.SelectPrevious(InventoryItemDataGrid);
                        keyEventArgs.Handled = true;
                        break;
                    case Key.Down:
                        DataGridKeyboardNavigation.SelectNext(InventoryItemDataGrid);
                        keyEventArgs.Handled = true;
                        break;
                    case Key.Return:
                        // Return adds the item here directly because the flag suppresses the
                        // grid's selection handler.
                        AddNewItemToInventory(InventoryItemDataGrid.SelectedItem as RepositoryRecordViewModel);
                        ItemSelectionPopup.IsOpen = false;
                        break;
                    case Key.Escape:
                        ItemSelectionPopup.IsOpen = false;
                        break;
                    case Key.Right:
                        break;
                }
            }
        }

        #endregion
    }
}
