/*
 * Specialises the record selector for item repository key entities: the constructor wires the XAML
 * elements, restricts accepted entities to the item key type, sorts the grid, and builds the
 * record collection filtered to item records and to the current filter text, refreshed 250 ms
 * after typing. Picking a row writes the record's id to the selected entity and renames it after
 * the item, both inside one undoable composite command, and then updates the detail panel.
 */
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.WPF.UIUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
    /// <summary>
    /// Interaction logic for ItemSpawnerView.xaml
    /// </summary>
    public partial class ItemSpawnerView : CustomViews.RepositoryRecordSelectorBase, ICustomView
    {
        public ItemSpawnerView()
        {
            this.InitializeComponent();
            SetElements(ItemsGrid, SelectedItemGrid, NoAssignmentGrid, this.Filter);
            entityTypes = new List<string>() { "ZItemRepositoryKeyEntity" };
            // Called after InitializeComponent because it needs the grid's columns.
            SetSortDirection();

            // ModelFilter keeps only item records. ViewModelFilter reads filterExpression on every
            // evaluation, so RefreshViewModelFilter applies the latest typed text.
            records = new SynchronizedObservableCollection<RENNOTIX.Tools.G2Utility.Collections.ObservableSet<Tools.Repository.Core.Record>, Tools.Repository.Core.Record, CustomViews.RepositoryRecordViewModel>(new CustomViews.RepositoryRecordViewModelFactory(), new FilterSetup<Tools.Repository.Core.Record, CustomViews.RepositoryRecordViewModel>() { ModelFilter = CustomViews.RepositoryRecordViewModel.IsItem, ViewModelFilter = (viewModel) => CustomViews.RepositoryRecordViewModel.Filter(viewModel, this.filterExpression) });
            this.delayedUpdate = new Tools.G2Utility.DelayedUpdate(this.records.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
        }


        /// <summary>
        /// Acts only when the chosen id differs from the stored one, so the programmatic selection
        /// made by SelectCurrentRecord does not write the property again.
        /// </summary>
        private void ItemsGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.selectedEntity == null)
                return;

            DataGrid dataGrid = (DataGrid)sender;
            CustomViews.RepositoryRecordViewModel selectedItem = dataGrid.SelectedItem as CustomViews.RepositoryRecordViewModel;
            if (selectedItem == null)
                return;

            Guid newRecordId = selectedItem.Id;
            Guid oldRecordId = (Guid)this.selectedEntity.GetPropertyValue(this.repositoryIdProperty);

            if (oldRecordId != newRecordId)
            {
                // Groups the property change and the rename so they undo as one step; nothing is
                // committed if no command ran.
                using (var compositeScope = new CompositeCommandScope("Setting record"))
                {
                    CoreEntityCommands.SetProperty(this.selectedEntity, this.repositoryIdProperty, newRecordId);
                    if (this.selectedEntity.SupportedTypes.Contains("ZItemRepositoryKeyEntity"))
                    {
                        // Renaming needs a non-empty CommonName and a parent, because the unique
                        // name is computed among the parent's children; for example, CommonName
                        // "Crowbar" gives a name based on "ItemKey_Crowbar".
                        if ((!selectedItem.CommonName.IsNullOrEmpty()) && this.selectedEntity.Parent != null)
                        {
                            var name = "ItemKey_" + selectedItem.CommonName;
                            name = EntityNaming.GetValidEntityName(name);
                            name = EntityNaming.GetUniqueEntityName(this.selectedEntity.Parent, name);
                            CoreEntityCommands.RenameEntity(this.selectedEntity, name);
                        }
                    }

                    compositeScope.CommitIfNonEmpty();
                }

                // Updates the detail panel directly with the chosen view model instead of looking
                // the record up again.
                SetCurrentRecordViewModel(selectedItem);
            }
            
        }
    }
}
