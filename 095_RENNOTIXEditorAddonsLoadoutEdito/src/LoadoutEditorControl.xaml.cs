/*
 * A WPF tool window that lets the user build a loadout from repository records and scene entities:
 * an outfit, an entrance, weapons, a container, three gear slots and the contents of each stash
 * point. Each choice is pushed to the running engine. Each list is a
 * SynchronizedObservableCollection over a repository source. A model filter keeps one kind of
 * record or entity, and a view-model filter matches a text expression that a DelayedUpdate
 * re-applies after a 250 ms delay. Show binds the drop-downs, sends the current state and
 * subscribes to repository and engine events; Hide removes those handlers and detaches the
 * sources. Selection handlers record choices in selectedValues, which user settings persist as
 * XML, then call the Send methods. Those build the inventory JSON, the stash point overloads and
 * the exclusive entrance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Addons.LoadoutEditor;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.Addons.LoadoutEditor.ViewModels;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Newtonsoft.Json.Linq;

namespace RENNOTIX.Editor.Addons.LoadoutEditor
{
    public partial class LoadoutEditorControl : UserControl, IWpfToolWindow, IDisposable, IUserCustomizable
    {
        // Needed for RENNOTIX.Editor.Services.IUserCustomizable
        public void LoadSettings(string prefix, IUserSettings settings)
        {
            string selectedValuesXmlString;

            // The key is the given prefix plus "DefaultLoadoutItems". When no such setting exists,
            // the remembered selections stay as they are. When it does exist, the dictionary is
            // cleared first, so stored entries replace the current ones rather than merging with
            // them.
            if (settings.TryGetSetting(prefix + "DefaultLoadoutItems", out selectedValuesXmlString))
            {
                selectedValues.Clear();
                // Uses the same element name that SaveSettings passes to ToXmlString, so a value
                // saved by one can be read back by the other.
                selectedValues.LoadFromXml(selectedValuesXmlString, "defaultLoadoutItems");
            }
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
            // Writes every remembered slot-to-ID pair under one setting. This includes "disguise",
            // "entrance", "gear1" and each stash point slot name.
            var settingsString = selectedValues.ToXmlString("defaultLoadoutItems");
            settings.SetUserSetting(prefix + "DefaultLoadoutItems", settingsString);
        }

        /// <summary>
        /// Gets called by the UserSettingsService when settings for the loaded scene are loaded.
        /// </summary>
        public void LoadSceneSettings()
        {
        }

        /// <summary>
        /// Gets called by the UserSettingsService when settings for the loaded scene are being saved.
        /// </summary>
        public void SaveSceneSettings()
        {
        }

        public string Title => "Loadout Editor";

        /// <summary>
        /// The entrance entity currently chosen in entranceDropDown. RefreshItemSources clears it
        /// when the entity leaves the scene, and SendEntranceSelection reads it to restrict the
        /// engine to that entrance.
        /// </summary>
        private Entity selectedEntrance;

        /// <summary>
        /// Maps slot names to repository ID strings. The keys are "disguise", "entrance", "gear1"
        /// and the Name of each stash point slot. SelectActiveSlotItems reads it to preselect
        /// items, and it is saved and restored through user settings.
        /// </summary>
        readonly Dictionary<string, string> selectedValues = new Dictionary<string, string>();

        readonly IEngineService engineService;
        private readonly IRepositoryService repository;
        private readonly IUserSettingsService userSettingsService;

        /// <summary>
        /// Each record collection wraps every record its ModelFilter accepts in a view model made
        /// by its factory. Its ViewModelFilter then narrows the visible entries by the matching
        /// filter expression field.
        /// </summary>
        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > outfits;

        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Entity>,
            Entity,
            RepositoryEntityViewModel
        > entrances;

        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > concealedWeapons;

        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > carriedWeapons;

        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > containers;

        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > props;

        /// <summary>
        /// Built with only a model filter, so its entries follow the scene's stash point entities
        /// with no text filter. Its Source is assigned in Show from the scene entities.
        /// </summary>
        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Entity>,
            Entity,
            RepositoryEntityViewModel
        > stashpoints;

        /// <summary>
        /// Read-only accessors for bindings. Show sets StashPointGrid.DataContext to this control,
        /// so controls inside the grid can reach these lists by name.
        /// </summary>
        public SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > Containers => containers;

        public SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > CarriedWeaopons => carriedWeapons;

        public SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > ConcealedWeapons => concealedWeapons;

        public SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > Props => props;

        public SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>, Record,
            ItemRecordViewModel
        > ItemsAndOutfits => itemsAndOutfits;

        public SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Entity>,
            Entity,
            RepositoryEntityViewModel
        > Stashpoints => stashpoints;

        /// <summary>
        /// Holds records that are items or outfits, filtered with stashPointFilterExpression, so
        /// the stash point filter box narrows this list.
        /// </summary>
        private readonly SynchronizedObservableCollection<
            RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
            Record,
            ItemRecordViewModel
        > itemsAndOutfits;

        /// <summary>
        /// The filter texts read by the ViewModelFilter lambdas. Because the lambdas capture this,
        /// the text in place when a refresh runs is the text that applies.
        /// </summary>
        string outfitFilterExpression = string.Empty;
        string concealedWeaponFilterExpression = string.Empty;
        string carriedWeaponFilterExpression = string.Empty;
        string containerFilterExpression = string.Empty;
        string propFilterExpression = string.Empty;
        string stashPointFilterExpression = string.Empty;
        string entranceFilterExpresion = string.Empty;

        /// <summary>
        /// The handlers call these with ?. because the fields are only assigned after
        /// InitializeComponent, and a text event could arrive before then.
        /// </summary>
        private DelayedUpdate outfitDelayedUpdate;
        private DelayedUpdate concealedWeaponDelayedUpdate;

        private DelayedUpdate carriedWeaponDelayedUpdate;
        private DelayedUpdate containersDelayedUpdate;
        private DelayedUpdate propDelayedUpdate;
        private DelayedUpdate stashPointDelayedUpdate;
        private DelayedUpdate entranceDelayedUpdate;

        public LoadoutEditorControl()
        {
            InitializeComponent();

            // Services are resolved once from the service manager and kept for the control's
            // lifetime. Later code uses them without checking for null, apart from the repository
            // check in RefreshItemSources.
            this.engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            this.repository = ServiceManager.Instance.GetServiceInstance<IRepositoryService>();
            this.userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

            // Each collection gets its own ItemRecordViewModelFactory. The outfit list keeps
            // records accepted by IsOutfitRecord and matches view models against
            // outfitFilterExpression.
            this.outfits = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
                Record,
                ItemRecordViewModel
            >(new ItemRecordViewModelFactory(), new FilterSetup<Record, ItemRecordViewModel>
            {
                ModelFilter = ItemRecordViewModel.IsOutfitRecord,
                ViewModelFilter = (ItemRecordViewModel viewModel) => ItemRecordViewModel.Filter(viewModel, outfitFilterExpression)
            });

            this.itemsAndOutfits = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
                Record,
                ItemRecordViewModel
            >(new ItemRecordViewModelFactory(), new FilterSetup<Record, ItemRecordViewModel>
            {
                ModelFilter = ItemRecordViewModel.IsItemOrOutfit,
                ViewModelFilter = (ItemRecordViewModel viewModel) => ItemRecordViewModel.FilterOutfitAndItems(viewModel, this.stashPointFilterExpression)
            });


            // Entrances come from scene entities. They are restricted to entrance entities that
            // carry a repository ID, and are wrapped by the entrance view-model factory.
            this.entrances = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Entity>,
                Entity,
                RepositoryEntityViewModel
            >(new RepositoryEntityViewModel.EntranceEntityViewModelFactory(), new FilterSetup<Entity, RepositoryEntityViewModel>
            {
                ModelFilter = RepositoryEntityViewModel.IsEntranceEntityWithRepositoryId,
                ViewModelFilter = (RepositoryEntityViewModel viewModel) => RepositoryEntityViewModel.Filter(viewModel, this.entranceFilterExpresion)
            });

            this.concealedWeapons = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
                Record,
                ItemRecordViewModel
            >(new ItemRecordViewModelFactory(), new FilterSetup<Record, ItemRecordViewModel>
            {
                ModelFilter = ItemRecordViewModel.IsConcealedWeapon,
                ViewModelFilter = (ItemRecordViewModel viewModel) => ItemRecordViewModel.Filter(viewModel, this.concealedWeaponFilterExpression)
            });

            this.carriedWeapons = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
                Record,
                ItemRecordViewModel
            >(new ItemRecordViewModelFactory(), new FilterSetup<Record, ItemRecordViewModel>
            {
                ModelFilter = ItemRecordViewModel.IsCarriedWeapon,
                ViewModelFilter = (ItemRecordViewModel viewModel) => ItemRecordViewModel.Filter(viewModel, this.carriedWeaponFilterExpression)
            });

            this.containers = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
                Record,
                ItemRecordViewModel
            >(new ItemRecordViewModelFactory(), new FilterSetup<Record, ItemRecordViewModel>
            {
                ModelFilter = ItemRecordViewModel.IsContainer,
                ViewModelFilter = (ItemRecordViewModel viewModel) => ItemRecordViewModel.Filter(viewModel, this.containerFilterExpression)
            });

            this.props = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Record>,
                Record,
                ItemRecordViewModel
            >(new ItemRecordViewModelFactory(), new FilterSetup<Record, ItemRecordViewModel>
            {
                ModelFilter = ItemRecordViewModel.IsProp,
                ViewModelFilter = (ItemRecordViewModel viewModel) => ItemRecordViewModel.Filter(viewModel, this.propFilterExpression)
            });


            // Stash points reuse the entrance view-model factory, which gives
            // RepositoryEntityViewModel instances over stash point entities.
            this.stashpoints = new SynchronizedObservableCollection<
                RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Entity>,
                Entity,
                RepositoryEntityViewModel
            >(new RepositoryEntityViewModel.EntranceEntityViewModelFactory(), new FilterSetup<Entity, RepositoryEntityViewModel>
            {
                ModelFilter = RepositoryEntityViewModel.IsStashPointEntity
            });


            // Each DelayedUpdate is bound to one collection's RefreshViewModelFilter with a 250 ms
            // delay. The filter-text handlers queue them instead of refiltering on every
            // keystroke.
            this.stashPointDelayedUpdate = new DelayedUpdate(this.itemsAndOutfits.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
            this.outfitDelayedUpdate = new DelayedUpdate(this.outfits.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
            this.entranceDelayedUpdate = new DelayedUpdate(this.entrances.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));

            this.concealedWeaponDelayedUpdate = new DelayedUpdate(this.concealedWeapons.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
            this.entranceDelayedUpdate = new DelayedUpdate(this.entrances.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
            this.carriedWeaponDelayedUpdate = new DelayedUpdate(this.carriedWeapons.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
            this.containersDelayedUpdate = new DelayedUpdate(this.containers.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
            this.propDelayedUpdate = new DelayedUpdate(this.props.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));

            // Fills the record and entrance sources now if the repository has already loaded;
            // otherwise it shows the load failure in StatusTextBlock.
            this.RefreshRepositorySources();

            // Subscribed here rather than in Show; Hide removes these two handlers together with
            // the others.
            this.userSettingsService.SceneSettingsLoaded += LoadSceneSettings;
            this.userSettingsService.SceneSettingsSaving += SaveSceneSettings;
        }

        /// <summary>
        /// Refresh the selected item sources
        /// Call this if the selected entrance removed,
        /// or an outfit/item was removed from the repository.
        /// </summary>
        public void RefreshItemSources()
        {
            // With no repository service there is nothing to compare the selections against.
            if (repository == null)
            {
                return;
            }

            // Drops the entrance selection once its entity is no longer among the scene's
            // repository entities. Clearing the drop-down as well keeps it from showing a removed
            // entity.
            if (!repository.RepositoryEntitiesOnCurrentScene.Contains(this.selectedEntrance))
            {
                this.selectedEntrance = null;
                this.entranceDropDown.SelectedItem = null;
            }

            // Each top-level drop-down loses its selection if the record behind it no longer
            // exists in the repository.
            this.CheckSelectedItemRecord(outfitDropDown);
            this.CheckSelectedItemRecord(carriedWeaponDropDown);
            this.CheckSelectedItemRecord(concealedWeaponDropDown);
            this.CheckSelectedItemRecord(containerDropDown);
            this.CheckSelectedItemRecord(gear1DropDown);
            this.CheckSelectedItemRecord(gear2DropDown);
            this.CheckSelectedItemRecord(gear3DropDown);

            // Stash point combo boxes exist only inside generated grid rows. ContainerFromItem
            // returns null for rows that have not been generated, and those rows are skipped.
            foreach (var stashpoint in this.stashpoints)
            {
                var container = StashPointGrid.ItemContainerGenerator.ContainerFromItem(stashpoint) as DataGridRow;

                if (container != null)
                {
                    foreach (DataGridColumn column in StashPointGrid.Columns)
                    {
                        var cell = column.GetCellContent(container);

                        // Finds the first DataGridComboBox in the cell's visual tree. Cells
                        // without one give null and are ignored.
                        var comboBox = GetChildOfType<DataGridComboBox>(cell);

                        if (comboBox != null && comboBox.SelectedItem != null)
                        {
                            this.CheckSelectedItemRecord(comboBox);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if the selected record still exists in the repository
        /// Used in conjunction with RefeshItemSources()
        /// </summary>
        public void CheckSelectedItemRecord(DataGridComboBox comboBox)
        {
            // Only selections that are ItemRecordViewModel instances are checked; any other
            // selected object is left in place.
            var selectedItem = comboBox.SelectedItem;
            if (selectedItem != null)
            {
                var oldValue = selectedItem as ItemRecordViewModel;
                if (oldValue != null)
                {
                    // Existence is tested by the record's ID_. A missing record clears the combo's
                    // selection and ends the check.
                    if (!repository.DoesRecordExist(oldValue.Record.ID_))
                    {
                        comboBox.SelectedItem = null;
                        return;
                    }
                    else
                    {
                        repository.FindRecord(oldValue.Record.ID_);
                    }
                }
            }
        }

        public void Show()
        {
            // Assigning ItemsSource null before the collection makes each ComboBox rebind even
            // when it already holds the same collection instance.
            this.StashPointGrid.DataContext = this;

            this.RefreshRepositorySources();

            this.outfitDropDown.ItemsSource = null;
            this.outfitDropDown.ItemsSource = this.outfits;

            this.entranceDropDown.ItemsSource = null;
            this.entranceDropDown.ItemsSource = this.entrances;

            this.concealedWeaponDropDown.ItemsSource = null;
            this.concealedWeaponDropDown.ItemsSource = this.concealedWeapons;

            this.carriedWeaponDropDown.ItemsSource = null;
            this.carriedWeaponDropDown.ItemsSource = this.carriedWeapons;

            this.containerDropDown.ItemsSource = null;
            this.containerDropDown.ItemsSource = this.containers;

            // All three gear drop-downs share the props collection, so they list the same view
            // model objects.
            this.gear1DropDown.ItemsSource = null;
            this.gear1DropDown.ItemsSource = this.props;

            this.gear2DropDown.ItemsSource = null;
            this.gear2DropDown.ItemsSource = this.props;

            this.gear3DropDown.ItemsSource = null;
            this.gear3DropDown.ItemsSource = this.props;

            // Stash points are taken from the scene's repository entities and then filtered by the
            // stashpoints model filter.
            this.stashpoints.Source = this.repository.RepositoryEntitiesOnCurrentScene;

            // Update the DataContext to refresh the drop down values in the grid
            this.StashPointGrid.DataContext = null;
            this.StashPointGrid.DataContext = this;

            // Runs after the grid is rebound, so stash point rows that are already generated can
            // be checked.
            RefreshItemSources();

            // Pushes the current stash point, inventory and entrance state so the engine matches
            // the editor as soon as it opens.
            SendStashpoints();
            SendInventory();
            SendEntranceSelection();

            // Hide removes each of these handlers. Show and Hide must alternate, because a second
            // Show without a Hide would attach every handler again and each event would run it
            // twice.
            this.repository.RepositoryReloaded += RefreshRepositorySources;

            this.engineService.SceneSynchronizedComplete += OnSceneSynchronizedComplete;
            this.repository.RepositoryEntityIdPropertyChanged += this.OnRepositoryEntityIdPropertyChanged;
            this.engineService.ActiveEngineConnectionStateChanged += this.OnActiveEngineConnectionStateChanged;
            this.repository.RepositoryEntitiesOnCurrentScene.CollectionChanged += this.RepositoryEntitiesOnSceneChanged;
        }

        public void Dispose()
        {
            // Disposal only detaches events and sources through Hide.
            Hide();
        }

        public void Hide()
        {
            this.repository.RepositoryReloaded -= RefreshRepositorySources;
            this.engineService.SceneSynchronizedComplete -= OnSceneSynchronizedComplete;

            this.engineService.ActiveEngineConnectionStateChanged -= this.OnActiveEngineConnectionStateChanged;
            this.repository.RepositoryEntitiesOnCurrentScene.CollectionChanged -= this.RepositoryEntitiesOnSceneChanged;

            this.repository.RepositoryEntityIdPropertyChanged -= this.OnRepositoryEntityIdPropertyChanged;
            this.userSettingsService.SceneSettingsLoaded -= this.LoadSceneSettings;
            this.userSettingsService.SceneSettingsSaving -= this.SaveSceneSettings;

            this.outfitDropDown.ItemsSource = null;

            // Clearing Source stops each collection from following the repository; Show or a later
            // RefreshRepositorySources attaches them again.
            this.outfits.Source = null;
            this.entrances.Source = null;
            this.concealedWeapons.Source = null;
            this.carriedWeapons.Source = null;
            this.containers.Source = null;
            this.props.Source = null;
            this.stashpoints.Source = null;
        }

        private void OnCopyLoadoutClicked(object sender, RoutedEventArgs e)
        {
            // The clipboard receives the same JSON string that SendInventory passes to the engine.
            var json = GetLoadoutJSON();
            Clipboard.SetText(json);
        }

        private void OnStashPointSelectionChanged(object sender)
        {
            this.SendStashpoints();
        }

        private void OnOutfitFilterTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // The sender must be a TextBox, or the cast throws. The new text is swapped in
            // atomically and a delayed refilter is queued rather than run at once.
            var oldValue = Interlocked.Exchange(ref this.outfitFilterExpression, ((TextBox)sender).Text);
            this.outfitDelayedUpdate?.QueueUpdate();
        }

        private void OnEntranceFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Interlocked.Exchange(ref this.entranceFilterExpresion, ((TextBox)sender).Text);
            this.entranceDelayedUpdate?.QueueUpdate();
        }

        private void OnConcealedWeaponFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Interlocked.Exchange(ref this.concealedWeaponFilterExpression, ((TextBox)sender).Text);
            this.concealedWeaponDelayedUpdate?.QueueUpdate();
        }

        private void OnCarriedWeaponFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Interlocked.Exchange(ref this.carriedWeaponFilterExpression, ((TextBox)sender).Text);
            this.carriedWeaponDelayedUpdate?.QueueUpdate();
        }

        private void OnContainerFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Interlocked.Exchange(ref this.containerFilterExpression, ((TextBox)sender).Text);
            this.containersDelayedUpdate?.QueueUpdate();
        }

        private void GearDropDown_OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Interlocked.Exchange(ref this.propFilterExpression, ((TextBox)sender).Text);
            this.propDelayedUpdate?.QueueUpdate();
        }

        private void OnStashPointFilterChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Interlocked.Exchange(ref this.stashPointFilterExpression, ((TextBox)sender).Text);
            this.stashPointDelayedUpdate?.QueueUpdate();
        }

        /// <summary>
        /// Each slot first defaults to its first item, or null when it has no items. A remembered
        /// ID then overrides that default. For example, if "stash1" maps to an ID that no item's
        /// ID_ matches, the slot ends with null rather than the first item.
        /// </summary>
        public void SelectActiveSlotItems(IEnumerable<RepositoryLoadoutSlot> slots)
        {
            foreach (var slot in slots)
            {
                slot.SelectedItem = slot.Items.FirstOrDefault();

                if (selectedValues.ContainsKey(slot.Name))
                {
                    string selectedId = selectedValues[slot.Name];
                    slot.SelectedItem = slot.Items.FirstOrDefault(i => i.ID_.ToString() == selectedId);
                }
            }
        }

        /// <summary>
        /// For Entity, extract m_sId as Guid
        /// </summary>
        public Guid ExtractRepositoryId(Entity entity)
        {
            // Only a boxed Guid in "m_sId" counts. A missing property or a value of any other type
            // yields Guid.Empty.
            if (entity.TryGetPropertyValue("m_sId", out object idObject))
            {
                var idValue = idObject as Guid?;
                if (idValue.HasValue)
                {
                    return idValue.Value;
                }
            }

            return Guid.Empty;
        }

        private void RepositoryEntitiesOnSceneChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshItemSources();
        }

        /// <summary>
        /// Refresh the repository derivative sources
        /// </summary>
        private void RefreshRepositorySources()
        {
            // On a failed load the sources keep whatever they held before; only the status text
            // changes.
            var status = this.repository.LoadStatus;
            if (status.HasSucceeded)
            {
                this.entrances.Source = this.repository.RepositoryEntitiesOnCurrentScene;
                // All record collections share repository.Records, and each applies its own model
                // filter to it.
                this.outfits.Source = this.repository.Records;
                this.concealedWeapons.Source = this.repository.Records;
                this.carriedWeapons.Source = this.repository.Records;
                this.containers.Source = this.repository.Records;
                this.props.Source = this.repository.Records;
                this.itemsAndOutfits.Source = this.repository.Records;

                this.StatusTextBlock.Text = "";
            }
            else
            {
                // Display Errors
                this.StatusTextBlock.Text = $"{"Repository Loading FAILED with: \n"}{status.Information}";
            }

            // Runs on success and on failure, so stale selections are cleared either way.
            RefreshItemSources();
        }

        /// <summary>
        /// A repository ID change can invalidate IDs already sent to the engine, so selections are
        /// rechecked and all three engine states are resent.
        /// </summary>
        private void OnRepositoryEntityIdPropertyChanged(Entity entity, string propertyName, Guid previousId, Guid newId)
        {
            RefreshItemSources();
            SendStashpoints();
            SendInventory();
            SendEntranceSelection();
        }

        private void OnOutfitSelectionChanged(object sender)
        {
            var comboSender = sender as DataGridComboBox;
            if (comboSender == null)
            {
                return;
            }

            var selectedItem = comboSender.SelectedItem as ItemRecordViewModel;
            // Removing before setting means a cleared outfit selection leaves no "disguise" entry
            // to save or restore.
            selectedValues.Remove("disguise");
            if (selectedItem != null)
            {
                selectedValues["disguise"] = selectedItem.RepositoryIdString;
            }
            SendInventory();
        }

        private void OnItemSelectionChanged(object sender)
        {
            var comboSender = sender as DataGridComboBox;
            if (comboSender == null)
            {
                return;
            }
            SendInventory();
        }

        /// <summary>
        /// The combo's DataContext is the row's StashpointLoadoutSlot, and the chosen ID is stored
        /// under that slot's Name.
        /// </summary>
        private void OnStashpointSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboSender = sender as ComboBox;
            if (comboSender == null)
            {
                return;
            }

            var stashpoint = comboSender.DataContext as StashpointLoadoutSlot;
            if (stashpoint == null)
            {
                return;
            }


            // The remembered value is updated only when a selected item exists.
            if (stashpoint.SelectedItem != null)
            {
                selectedValues[stashpoint.Name] = stashpoint.SelectedItem.ID_.ToString();
            }

            SendStashpoints();

            // SelectionChanged is a bubbling routed event. Marking it handled keeps it from
            // reaching ancestor selectors such as the DataGrid.
            e.Handled = true;
        }


        private void OnEntranceSelectionChanged(object sender)
        {
            var comboSender = sender as DataGridComboBox;
            if (comboSender == null)
            {
                return;
            }

            // All entrances are re-enabled before the new choice is applied, so a cleared
            // selection leaves every entrance active.
            this.engineService.EnableAllEntrances();

            var selectedItem = comboSender.SelectedItem as RepositoryEntityViewModel;
            selectedValues.Remove("entrance");

            selectedEntrance = null;

            if (selectedItem != null)
            {
                selectedEntrance = selectedItem.Entity;

                // Stores the entity's m_sId as a string. An entity without one is stored as the
                // empty Guid's string form.
                selectedValues["entrance"] = ExtractRepositoryId(selectedEntrance).ToString();
            }

            SendEntranceSelection();
        }

        /// <summary>
        /// Gets the generated rows of the grid.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            // Rows are yielded lazily. When ItemsSource is not an IEnumerable, the sequence is a
            // single null. Items whose rows are not generated are skipped.
            var itemsSource = grid.ItemsSource as IEnumerable;
            if (null == itemsSource)
            {
                yield return null;
                yield break;
            }
            foreach (var item in itemsSource)
            {
                if (grid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow container)
                {
                    yield return container;
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested before its own subtree is
        /// searched, and the first match wins. A null root, or a tree with no T, gives null.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        private void SendStashpoints()
        {
            // For each generated row and column with a combo box, a selected ItemRecordViewModel
            // sends its RepositoryIdString for that stash point's m_sId. An empty combo sends ""
            // for the same ID, and a selection of any other type sends nothing.
            foreach (var stashpoint in this.stashpoints)
            {
                var container = StashPointGrid.ItemContainerGenerator.ContainerFromItem(stashpoint) as DataGridRow;

                if (container != null)
                {
                    foreach (DataGridColumn column in StashPointGrid.Columns)
                    {
                        var cell = column.GetCellContent(container);

                        var comboBox = GetChildOfType<DataGridComboBox>(cell);

                        if (comboBox != null)
                        {
                            if (comboBox.SelectedItem != null)
                            {
                                if (comboBox.SelectedItem is ItemRecordViewModel selectedItem)
                                {
                                    this.engineService.SetStashPointOverload(this.ExtractRepositoryId(stashpoint.Entity), selectedItem.RepositoryIdString);
                                }
                            }
                            else
                            {
                                this.engineService.SetStashPointOverload(this.ExtractRepositoryId(stashpoint.Entity), "");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Slots are emitted in a fixed order: container, disguise, concealed weapon, optional
        /// phantom container, carried weapon, then the three gear slots. For example, with only an
        /// outfit X and gear1 Y selected, the result is
        /// [{"Properties":{"LoadoutSlot":"disguise","RepositoryId":"X"}},{"Properties":{"LoadoutSlot":"gear","RepositoryId":"Y"}}].
        /// </summary>
        private string GetLoadoutJSON()
        {
            var array = new JArray();

            var container = this.containerDropDown.SelectedItem as ItemRecordViewModel;
            if (container != null)
            {
                array.Add(LoadoutJsonFromRecord(container.Record, "carrieditem"));
            }

            var selectedOutfit = this.outfitDropDown.SelectedItem as ItemRecordViewModel;
            if (selectedOutfit != null)
            {
                array.Add(LoadoutJsonFromRecord(selectedOutfit.Record, "disguise"));
            }

            var selectedConcealedWeapon = this.concealedWeaponDropDown.SelectedItem as ItemRecordViewModel;
            if (selectedConcealedWeapon != null)
            {
                array.Add(LoadoutJsonFromRecord(selectedConcealedWeapon.Record, "concealedweapon"));
            }

            var selectedCarriedWeapon = this.carriedWeaponDropDown.SelectedItem as ItemRecordViewModel;
            if (selectedCarriedWeapon != null)
            {
                // The phantom container is only considered when a carried weapon is chosen, and it
                // is placed just before that weapon in the array.
                var phantomContainer = GeneratePhantomContainer();
                if (phantomContainer != null)
                {
                    array.Add(phantomContainer);
                }

                array.Add(LoadoutJsonFromRecord(selectedCarriedWeapon.Record, "carriedweapon"));
            }

            var gear1 = this.gear1DropDown.SelectedItem as ItemRecordViewModel;
            if (gear1 != null)
            {
                array.Add(LoadoutJsonFromRecord(gear1.Record, "gear"));
                // Building the JSON also updates the remembered "gear1" entry. Every SendInventory
                // and every copy therefore records the current gear1 choice, or removes it.
                selectedValues["gear1"] = gear1.RepositoryIdString;
            }
            else
            {
                selectedValues.Remove("gear1");
            }

            var gear2 = this.gear2DropDown.SelectedItem as ItemRecordViewModel;
            if (gear2 != null)
            {
                array.Add(LoadoutJsonFromRecord(gear2.Record, "gear"));
            }

            var gear3 = this.gear3DropDown.SelectedItem as ItemRecordViewModel;
            if (gear3 != null)
            {
                array.Add(LoadoutJsonFromRecord(gear3.Record, "gear"));
            }

            // Formatting.None produces a single-line string with no indentation.
            return array.ToString(Newtonsoft.Json.Formatting.None);
        }

        private void SendInventory()
        {
            // Entrances are re-enabled here as well. Callers that also need the exclusive entrance
            // follow this with SendEntranceSelection.
            this.engineService.EnableAllEntrances();

            engineService.SetInventory(GetLoadoutJSON());
        }

        private JObject GeneratePhantomContainer()
        {
            // Applies only when no container is selected and IsSingle reports true for the
            // container list. The list's first element is then emitted as a "carrieditem" entry,
            // and the cast assumes it is an ItemRecordViewModel.
            if (this.containerDropDown.SelectedItem == null && this.containerDropDown.ItemsSource.IsSingle())
            {
                var enumerator = this.containerDropDown.ItemsSource.GetEnumerator();
                enumerator.MoveNext();
                var element = (ItemRecordViewModel)enumerator.Current;

                return LoadoutJsonFromRecord(element.Record, "carrieditem");
            }

            return null;
        }

        private JObject LoadoutJsonFromRecord(Record record, string slotKey)
        {
            // Inserts slotKey and the record's ID_ into a fixed
            // {"Properties":{"LoadoutSlot":...,"RepositoryId":...}} template. It is parsed into a
            // JObject so it can be added to the loadout array.
            var s = "{ \"Properties\": { \"LoadoutSlot\":\"" + slotKey + "\", \"RepositoryId\": \"" + record.ID_ + "\" }}";
            return JObject.Parse(s);
        }

        private void OnActiveEngineConnectionStateChanged(RENNOTIX.ToolsBase.Model.EngineInterface.IEngineController engine, bool isConnected)
        {
            // After an engine connects or disconnects, selections are rechecked and all state is
            // resent.
            RefreshItemSources();
            SendStashpoints();
            SendInventory();
            SendEntranceSelection();
        }

        private void OnSceneSynchronizedComplete(RENNOTIX.ToolsBase.Model.EngineInterface.IEngineController engine)
        {
            RefreshItemSources();
            SendStashpoints();
            SendInventory();
            SendEntranceSelection();
        }

        private void SendEntranceSelection()
        {
            // Every call first undoes any earlier exclusive entrance. With no entrance selected,
            // all entrances stay enabled.
            this.engineService.EnableAllEntrances();

            if (selectedEntrance == null)
            {
                return;
            }

            // The engine is addressed by the entity's m_sId; an entity without one is sent as
            // Guid.Empty.
            Guid entranceId = ExtractRepositoryId(selectedEntrance);

            this.engineService.EnableEntranceExclusively(entranceId);
        }
    }
}
