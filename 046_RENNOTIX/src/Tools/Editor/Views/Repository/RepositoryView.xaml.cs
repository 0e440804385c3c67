/*
 * Shows the repository entities on the current scene in a filterable grid and builds repository ID
 * assignments for them. Show binds the grid to the repository's entity set and subscribes to
 * selection, repository and document events, and Hide undoes each of these. A row is kept only
 * when both the checkbox filter (Prefilter) and the text filter (RepositoryEntityViewModel.Filter)
 * pass it, and every refresh is debounced by 250 ms. Grid selection and the shared selection
 * context are mirrored both ways, with a scope flag that stops an incoming selection from being
 * sent back out. The Assign button either applies the assignments at once or stages them in an
 * inspector panel, which most other actions hide and clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.Repository.ViewModel;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using static RENNOTIX.Tools.Editor.Model.Scene;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Views.Repository
{
    public sealed partial class RepositoryView : UserControl, IWpfToolWindow, IDisposable, IUserCustomizable, INotifyPropertyChanged
    {
        private readonly IDOMService domService;
        private readonly IRepositoryService repository;
        /// <summary>
        /// Selection context looked up by the name of IRepositoryService; its Entity selection is
        /// copied into the grid by OnRepositorySelectionChanged.
        /// </summary>
        private readonly SelectionContext repositorySelectionContext;
        /// <summary>
        /// Keeps one view model per entity of its Source set and exposes only those passing the
        /// filter set up in the constructor.
        /// </summary>
        private readonly SynchronizedObservableCollection<ObservableSet<Entity>, Entity, RepositoryEntityViewModel> recordsOnCurrentScene;
        /// <summary>
        /// Debounces filter refreshes: bursts of QueueUpdate calls within 250 ms are meant to end
        /// in one RefreshViewModelFilter.
        /// </summary>
        private readonly DelayedUpdate delayedFilterRefresh;
        /// <summary>
        /// Mirror of the grid's selected rows, kept current from the added and removed items of
        /// each SelectionChanged event.
        /// </summary>
        private readonly List<RepositoryEntityViewModel> selectedEntities;
        private readonly ObservableCollection<PropertyAssignment> pendingAssignments;
        /// <summary>
        /// Set while an outside selection is pushed into the grid, so SelectedEntitiesChanged only
        /// updates the mirror and does not reselect through CoreEntityCommands.
        /// </summary>
        private readonly ScopeFlag hasExternalSelectionChange;

        /// <summary>
        /// Starts as SMART, the enum's first member and so its default value.
        /// </summary>
        private AssignMode assignMode;
        private string filterExpression;
        /// <summary>
        /// Document whose events are subscribed, kept so exactly these handlers can be detached
        /// when the document changes.
        /// </summary>
        private EntityDocument currentScene;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Dispose only detaches everything through Hide.
        /// </summary>
        public void Dispose()
        {
            Hide();
        }

        /// <summary>
        /// Settings are neither loaded nor saved; both methods are empty.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings) {}
        public void SaveSettings(string prefix, IUserSettings settings) {}

        #endregion

        //=====================================================================================================
        //  Construction/Destruction 
        //=====================================================================================================
        #region Construction/Destruction

        public string Title => "Repository Entities on Scene";

        public RepositoryView()
        {
            selectedEntities = new List<RepositoryEntityViewModel>();
            pendingAssignments = new ObservableCollection<PropertyAssignment>();
            hasExternalSelectionChange = new ScopeFlag();
            filterExpression = string.Empty;
            var serviceManager = ServiceManager.Instance;
            domService = serviceManager.GetServiceInstance<IDOMService>();
            repository = serviceManager.GetServiceInstance<IRepositoryService>();
            var selectionManager = Singleton<SelectionManager>.Instance;
            repositorySelectionContext = selectionManager.GetSelectionContext(nameof(IRepositoryService));
            var repositoryEntityViewModelFactory = new RepositoryEntityViewModelFactory(repository);
            // The lambda reads FilterExpression and the Show flags each time a row is tested, so
            // later changes only need a refresh, not a new filter.
            var filterSetup = new FilterSetup<Entity, RepositoryEntityViewModel>
            {
                ViewModelFilter = candidate => Prefilter(candidate) && RepositoryEntityViewModel.Filter(candidate, FilterExpression)
            };
            recordsOnCurrentScene = new SynchronizedObservableCollection<ObservableSet<Entity>, Entity, RepositoryEntityViewModel>(
                repositoryEntityViewModelFactory, filterSetup);
            // Created after recordsOnCurrentScene because the callback refreshes that collection.
            delayedFilterRefresh = new DelayedUpdate(() => recordsOnCurrentScene.RefreshViewModelFilter(), TimeSpan.FromMilliseconds(250));
            // HasPendingAssignments and DoesNotHavePendingAssignments are computed, so their
            // change must be raised by hand on each add, remove or clear.
            pendingAssignments.CollectionChanged += (_, __) => RaisePendingAssignmentsChanged();

            // All filters start on so every record shows; the flags are plain auto-properties set
            // before InitializeComponent, so bindings read these values first.
            ShowHealthyEntities = ShowUnassignedEntities = ShowDuplicateEntities = ShowUnbackedEntities = ShowOnlyEntitiesInActiveBrick = true;

            InitializeComponent();
        }

        public void Show()
        {
            // Records are bound before the document events, so the grid already holds rows when
            // the current document's handlers are attached.
            BindRecords();
            // Also handles the current document at once, not only later changes.
            BindToBrickChangedEvents(domService);
            repositorySelectionContext.SelectionChanged += OnRepositorySelectionChanged;
            repository.DuplicateIdEvaluationRequired += RepositoryOnDuplicateIdEvaluationRequired;
            repository.RepositoryReloaded += RepositoryOnRepositoryReloaded;
        }

        public void Hide()
        {
            // Detaches in the reverse order of Show.
            repository.RepositoryReloaded -= RepositoryOnRepositoryReloaded;
            repository.DuplicateIdEvaluationRequired -= RepositoryOnDuplicateIdEvaluationRequired;
            repositorySelectionContext.SelectionChanged -= OnRepositorySelectionChanged;
            UnBindFromBrickChangedEvents(domService);
            UnbindRecords();
        }

        #endregion

        //=====================================================================================================
        //  Properties and PropertyChanged Infrastructure
        //=====================================================================================================
        #region Properties and PropertyChanged Infrastructure

        public bool ShowHealthyEntities { get; set; }
        public bool ShowUnassignedEntities { get; set; }
        public bool ShowDuplicateEntities { get; set; }
        public bool ShowUnbackedEntities { get; set; }
        public bool ShowOnlyEntitiesInActiveBrick { get; set; }

        public string FilterExpression
        {
            // Never returns null, so the filter always gets a string.
            get { return filterExpression ?? string.Empty; }
            set
            {
                // Null is stored as an empty string; the setter then queues a refresh, which also
                // hides the inspector, and notifies bindings.
                Interlocked.Exchange(ref filterExpression, value ?? string.Empty);
                QueueFilterRefresh();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enumerating gives only the rows that passed the filter, the same ones the Assign button
        /// falls back to when nothing is selected.
        /// </summary>
        public IEnumerable<RepositoryEntityViewModel> FilteredRecordsOnCurrentScene => recordsOnCurrentScene;
        public ObservableCollection<PropertyAssignment> PendingAssignments => pendingAssignments;
        public bool HasPendingAssignments => PendingAssignments.Any();
        public bool DoesNotHavePendingAssignments => !PendingAssignments.Any();

        #region Protected Methods

        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises one PropertyChanged event per name, in the given order.
        /// </summary>
        private void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }

        private void RaisePendingAssignmentsChanged()
        {
            OnPropertyChanged(nameof(HasPendingAssignments), nameof(DoesNotHavePendingAssignments));
        }

        #endregion

        #endregion

        //=====================================================================================================
        //  Event Handlers
        //=====================================================================================================
        #region Event Handlers

        private void SelectedEntitiesChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // The mirror is updated before the flag check so it stays correct for outside
            // selection changes as well.
            selectedEntities.RemoveRange(selectionChangedEventArgs.RemovedItems.OfType<RepositoryEntityViewModel>());
            selectedEntities.AddRange(selectionChangedEventArgs.AddedItems.OfType<RepositoryEntityViewModel>());
            // While an outside selection is applied, the change is neither sent back nor allowed
            // to close the inspector.
            if (hasExternalSelectionChange) return;
            CoreEntityCommands.SelectEntities(selectedEntities.Select(vm => vm.Model));
            IsAssignmentInspectorVisible = false;
        }

        private void OnRepositorySelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Ignores selection changes that do not include the Entity type.
            if (!changedSelectionTypes.Contains(typeof(Entity))) return;
            using (hasExternalSelectionChange.Set())
            {
                var newSelection = repositorySelectionContext.GetSelection<Entity>();
                // Runs inside the scope flag so the grid's SelectionChanged updates only
                // selectedEntities.
                EntitiesGrid.SetSelectedItems<Entity, RepositoryEntityViewModel>(newSelection);
            }
        }

        private void RepositoryOnDuplicateIdEvaluationRequired(Func<Guid, int> numInstancesPerId)
        {
            IsAssignmentInspectorVisible = false;
            // Each view model reloads its IDs first, since Prefilter reads IdState and
            // CachedRepositoryIds and a row's state may have changed.
            foreach (var viewModel in recordsOnCurrentScene)
                viewModel.UpdateRepositoryIds();
            QueueFilterRefresh();
        }

        private void RepositoryOnRepositoryReloaded()
        {
            IsAssignmentInspectorVisible = false;
            // Rebinding resets Source and the selection mirror and re-reads the current selection.
            UnbindRecords();
            BindRecords();
        }

        #endregion

        //=====================================================================================================
        //  Binding: Records
        //=====================================================================================================
        #region Binding: Records

        void BindRecords()
        {
            // Points the synchronized collection at the repository's entity set for the current
            // scene.
            recordsOnCurrentScene.Source = repository.RepositoryEntitiesOnCurrentScene;
            EntitiesGrid.SelectionChanged += SelectedEntitiesChanged;
            // A one-element sequence holding typeof(Entity) forces the first sync from the
            // selection context into the grid.
            OnRepositorySelectionChanged(typeof(Entity).SingleValue());
            // Sets the data context here rather than in the constructor, so XAML bindings resolve
            // against these properties once records are bound.
            DataContext = this;
        }

        void UnbindRecords()
        {
            // Null Source detaches the collection from the repository set.
            recordsOnCurrentScene.Source = null;
            selectedEntities.Clear();
            EntitiesGrid.SelectionChanged -= SelectedEntitiesChanged;
        }

        #endregion

        //=====================================================================================================
        //  Binding: BrickChangedEvents
        //=====================================================================================================
        #region Binding: BrickChangedEvents

        private void BindToBrickChangedEvents(IDOMService iDomService)
        {
            iDomService.CurrentDocumentChanged += OnCurrentDocumentChanged;
            // Runs the handler once with the current document so its events are subscribed right
            // away.
            OnCurrentDocumentChanged(iDomService.CurrentDocument);
        }

        private void UnBindFromBrickChangedEvents(IDOMService iDomService)
        {
            iDomService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
            // Passing null detaches the handlers from the previous document and leaves
            // currentScene null.
            OnCurrentDocumentChanged(null);
        }

        void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            // Handlers come off the old document before the field is replaced, or they could not
            // be reached any more.
            if (currentScene != null)
            {
                currentScene.EntityFileChanged -= OnEntityFileChanged;
                currentScene.SceneEntity.ActiveBrickChanged -= OnActiveBrickChanged;
            }
            // Direct cast: null passes through, and an IEntityDocument that is not an
            // EntityDocument throws InvalidCastException.
            currentScene = (EntityDocument)newCurrentDocument;
            if (currentScene != null)
            {
                currentScene.SceneEntity.ActiveBrickChanged += OnActiveBrickChanged;
                currentScene.EntityFileChanged += OnEntityFileChanged;
            }
        }

        /// <summary>
        /// The refresh matters for ShowOnlyEntitiesInActiveBrick, and each currently shown row is
        /// told to re-raise IsInActiveBrick for its bindings.
        /// </summary>
        void OnActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
        {
            QueueFilterRefresh();
            foreach (var viewModel in FilteredRecordsOnCurrentScene)
                viewModel.RaiseIsInActiveBrickChanged();
        }

        void OnEntityFileChanged(EntityDocument sender, EntityFile file, string propertyName)
        {
            // Only changes to the root-entity list requeue the filter; other file property changes
            // are ignored.
            if (propertyName == nameof(EntityFile.RootEntities))
                QueueFilterRefresh();
        }

        #endregion

        //=====================================================================================================
        //  Filtering
        //=====================================================================================================
        #region Filtering

        bool Prefilter(object candidate)
        {
            // The cast throws if the candidate is not a RepositoryEntityViewModel.
            var vm = (RepositoryEntityViewModel) candidate;

            // Outside the active brick, a row is hidden whatever its ID state when this flag is
            // on.
            if (ShowOnlyEntitiesInActiveBrick && !vm.IsInActiveBrick) return false;

            // An unassigned row shows if either the Unassigned or the Unbacked box is checked.
            if (vm.IdState == RepositoryIdState.UNASSIGNED)
                return ShowUnassignedEntities || ShowUnbackedEntities;
            // True when at least one cached ID is not on the repository and Unbacked is checked;
            // e.g. a duplicated row with one such ID still shows with Duplicates unchecked.
            var shouldShowUnbacked = vm.CachedRepositoryIds.Any(id => !id.IsOnTheRepository) && ShowUnbackedEntities;
            if (vm.IdState == RepositoryIdState.DUPLICATED)
                return shouldShowUnbacked || ShowDuplicateEntities;
            // Rows that are neither unassigned nor duplicated count as healthy unless
            // shouldShowUnbacked already shows them.
            return shouldShowUnbacked || ShowHealthyEntities;
        }

        void QueueFilterRefresh()
        {
            // Every filter change hides the inspector, which also clears any staged assignments.
            IsAssignmentInspectorVisible = false;
            // The null check covers calls made before the debouncer exists.
            delayedFilterRefresh?.QueueUpdate();
        }

        #endregion
        
        private bool IsAssignmentInspectorVisible
        {
            set
            {
                // Hiding collapses the row to zero star height and disables the panel; showing
                // gives it one star.
                AssignmentInspectorView.Height = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                AssignmentInspectorView.IsEnabled = value;
                // Hiding discards staged assignments, which raises the pending-state properties
                // through CollectionChanged.
                if (!value) pendingAssignments.Clear();
            }
        }

        private void PerformAssignments(IEnumerable<PropertyAssignment> assignments)
        {
            // The repository runs first, because hiding the inspector clears pendingAssignments,
            // the same collection passed in by PerformAssignmentsButton_OnClick.
            repository.PerformAssignments(assignments);
            IsAssignmentInspectorVisible = false;
        }

        private void AssignButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Any earlier preview is dropped before new assignments are built.
            pendingAssignments.Clear();
            var assignments = new List<PropertyAssignment>();
            // Selected rows win; with no selection, a snapshot of all filtered rows is used.
            var entities = selectedEntities.Any() ? selectedEntities : FilteredRecordsOnCurrentScene.ToList();
            // With nothing selected and no filtered rows there is nothing to assign.
            if (!entities.Any()) return;
            var entitiesToBeAssigned = entities.Select(vm => vm.Model);
            // OVERRIDE overwrites existing values; SMART and SAFE both keep them in this first
            // pass.
            switch (assignMode)
            {
                case AssignMode.OVERRIDE:
                    {
                        assignments.AddRange(repository.FindRequiredAssignments(entitiesToBeAssigned, ExistingValueHandling.OVERWRITE_EXISTING_VALUE));
                        break;
                    }
                case AssignMode.SMART:
                case AssignMode.SAFE:
                    {
                        assignments.AddRange(repository.FindRequiredAssignments(entitiesToBeAssigned, ExistingValueHandling.RETAIN_EXISTING_VALUE));
                        break;
                    }
            }
            if(assignMode == AssignMode.SMART)
            {
                // Duplicated entities get replacement IDs, except for properties
                // whose current ID is already unique on the scene.
                var duplicatedEntities = entities
                    .Where(vm=>vm.IdState == RepositoryIdState.DUPLICATED)
                    .Select(vm => vm.Model);
                // The second SMART pass asks for overwriting assignments for the duplicated rows
                // only, so an entity can appear both here and in the first pass.
                var smartAssignments = repository.FindRequiredAssignments(duplicatedEntities, ExistingValueHandling.OVERWRITE_EXISTING_VALUE).ToList();
                // PropertyAssignments is copied with ToList so entries can be removed while
                // looping.
                foreach (var assignment in smartAssignments)
                foreach (var pair in assignment.PropertyAssignments.ToList())
                {
                    // Null is a valid value if we're trying to resolve uniqueness
                    assignment.Entity.TryGetPropertyValue(pair.Key, out object existingValue);
                    // Keep the replacement unless the current ID is unique.
                    if(!Guid.TryParse(Convert.ToString(existingValue), out var guidValue) 
                        || repository.NumEntitiesPerIdOnCurrentScene(guidValue) >= 2) 
                        continue;
                    
                    // Reached only when the old value parses as a Guid used by fewer than 2
                    // entities on the scene: a count of 1 drops the replacement, a count of 3
                    // keeps it, and null or non-Guid values keep it.
                    assignment.PropertyAssignments.Remove(pair.Key);
                }
                // Assignments left with no properties are dropped.
                var replacementAssignments = smartAssignments.Where(a => a.PropertyAssignments.Any());
                assignments.AddRange(replacementAssignments);
            }

            // An unchecked or indeterminate Preview box applies the assignments at once.
            if (!PreviewCheckBox.IsChecked.GetValueOrDefault(false))
            {
                PerformAssignments(assignments);
                return;
            }

            // With Preview checked, assignments are staged and the inspector shown for
            // confirmation.
            pendingAssignments.AddRange(assignments);
            IsAssignmentInspectorVisible = true;
        }

        private void PerformAssignmentsButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is sent to the repository when no assignments are staged.
            if (!pendingAssignments.Any()) return;
            PerformAssignments(pendingAssignments);
        }

        private void FilterCheckBoxes_OnClick(object sender, RoutedEventArgs e)
        {
            QueueFilterRefresh();
        }

        /// <summary>
        /// Right-click on a state checkbox turns off the four state filters and checks only the
        /// clicked box; the active-brick filter is left as it is.
        /// </summary>
        private void FilterCheckBoxes_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowHealthyEntities = ShowUnassignedEntities = ShowDuplicateEntities = ShowUnbackedEntities = false;
            ((CheckBox)sender).IsChecked = true;
            // The Show flags do not notify on their own, so the change is raised here for the
            // checkbox bindings.
            OnPropertyChanged(nameof(ShowHealthyEntities), nameof(ShowUnassignedEntities), nameof(ShowDuplicateEntities), nameof(ShowUnbackedEntities));
            QueueFilterRefresh();
        }

        private void ClearAllFilters_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHealthyEntities = ShowUnassignedEntities = ShowDuplicateEntities = ShowUnbackedEntities = 
            ShowOnlyEntitiesInActiveBrick = true;
            OnPropertyChanged(nameof(ShowHealthyEntities), nameof(ShowUnassignedEntities), nameof(ShowDuplicateEntities), nameof(ShowUnbackedEntities), 
                              nameof(ShowOnlyEntitiesInActiveBrick));
            // Clearing the text box fires TextChanged when it held text, which also resets
            // FilterExpression; the extra refresh is merged by the debounce.
            FilterTextBox.Text = string.Empty;
            QueueFilterRefresh();
        }

        private void FilterTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke updates FilterExpression, and the 250 ms debounce groups the
            // refreshes.
            FilterExpression = ((TextBox) sender).Text;
        }

        private void EntitiesGrid_OnCopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            // Copies the property name and value of the active row
            RENNOTIX.Tools.WPF.UIUtility.Util.Grid_LeaveOnlyCurrentCellCopyPasteData(sender, e);
        }

        private void SmartRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Changing the mode hides the inspector, so a preview built under the old mode cannot
            // be applied.
            assignMode = AssignMode.SMART;
            IsAssignmentInspectorVisible = false;
        }

        private void SafeRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            assignMode = AssignMode.SAFE;
            IsAssignmentInspectorVisible = false;
        }

        private void OverrideRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            assignMode = AssignMode.OVERRIDE;
            IsAssignmentInspectorVisible = false;
        }

        private void PreviewCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggling Preview drops any staged assignments.
            IsAssignmentInspectorVisible = false;
        }

        #region Nested Types

        /// <summary>
        /// SMART is the first member and so the default of assignMode.
        /// </summary>
        enum AssignMode
        {
            SMART,
            SAFE,
            OVERRIDE
        }

        #endregion
    }
}
