/*
 * Lists outfit records in a filterable grid and writes the chosen record's ID into the selected
 * entity's ID property. The records collection applies two filters: a model filter that limits it
 * to outfits, or only to hero disguises, and a view-model filter over the current filter text.
 * That text filter is reapplied through a delayed update. When a cloth bundle spawn entity gets a
 * new record, it is also renamed to match the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Editor.Addons.EntitySmartView.CustomViews;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.WPF.UIUtility;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
	public partial class OutfitRepositoryView : RepositoryRecordSelectorBase, ICustomView
	{
		///////////////////////////////////////////////////////////////////////////////
		// auto created from /UIDefinition
		//
		// Controls:
		//   System.Windows.Controls.StackPanel   SelectedOutfitPanel
		//   System.Windows.Controls.Grid         SelectedOutfitGrid
		//   System.Windows.Controls.Grid         NoAssignmentGrid
		//   System.Windows.Controls.TextBox      Filter
		//   System.Windows.Controls.DataGrid     OutfitsGrid

		public OutfitRepositoryView(IEnumerable<string> entityTypes, string idPropertyName, bool onlyHeroDisguises)
		{
			// Must run first, because the named controls passed to SetElements are created here.
			this.InitializeComponent();
			this.SetElements(OutfitsGrid, this.SelectedOutfitGrid, this.NoAssignmentGrid, this.Filter);
			this.entityTypes = entityTypes.ToList();
			this.repositoryIdProperty = idPropertyName;
			
			// Must come before the DelayedUpdate is created, because binding
			// this.records.RefreshViewModelFilter as a delegate needs records to be non-null.
			this.CreateRecordCollection(onlyHeroDisguises);
			this.SetSortDirection();
			this.delayedUpdate = new DelayedUpdate(this.records.RefreshViewModelFilter, TimeSpan.FromMilliseconds(250));
		}

		/// <summary>
		/// With these defaults the view has no entity types, an empty ID property name, and shows
		/// only hero disguises.
		/// </summary>
		public OutfitRepositoryView() : this(new List<string>(), string.Empty, true)
		{
		}

		private void CreateRecordCollection(bool onlyHeroDisguises)
		{
			var modelFilter = (Func<Record, bool>)RepositoryRecordViewModel.IsOutfit;
			if (onlyHeroDisguises)
			{
				// IsHeroOutfit also checks for the Outfit type, so this narrows the IsOutfit
				// filter rather than replacing it.
				modelFilter = IsHeroOutfit;
			}
			this.records =
				new SynchronizedObservableCollection<ObservableSet<Record>, Record, RepositoryRecordViewModel>(
					new RepositoryRecordViewModelFactory(),
					new FilterSetup<Record, RepositoryRecordViewModel>
					{
						ModelFilter = modelFilter,
						ViewModelFilter = viewModel => RepositoryRecordViewModel.FilterOutfit(viewModel, this.filterExpression)
					});
		}

		/// <summary>
		/// Ignores the event when no entity is selected or when the selection is not a record, for
		/// example when it is cleared.
		/// </summary>
		private void OutfitsGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.selectedEntity == null)
			{
				return;
			}
			var dataGrid = (DataGrid)sender;
			var record = dataGrid.SelectedItem as RepositoryRecordViewModel;
			if (record == null)
			{
				return;
			}

			var newRepositoryId = record.Id;
			// Unboxing throws if the property does not hold a Guid.
			var currentRepositoryId = (Guid)this.selectedEntity.GetPropertyValue(this.repositoryIdProperty);
			// Choosing the record that is already assigned issues no command.
			if (currentRepositoryId != newRepositoryId)
			{
				// The ID change and the possible rename are committed together as one batch.
				using (var batch = new CompositeCommandScope("Setting record"))
				{
					CoreEntityCommands.SetProperty(this.selectedEntity, this.repositoryIdProperty, newRepositoryId);

					if (this.selectedEntity.SupportedTypes.Contains("ZClothBundleSpawnEntity") && !record.CommonName.IsNullOrEmpty() && this.selectedEntity.Parent != null)
					{
						//these things know their own names! Need to call Rename
						var entityName = "ClothBundleSpawn_" + record.CommonName;
						entityName = EntityNaming.GetValidEntityName(entityName);
						// The name is first made valid, then made unique within the parent, which
						// is why a non-null Parent is required above.
						entityName = EntityNaming.GetUniqueEntityName(this.selectedEntity.Parent, entityName);
						CoreEntityCommands.RenameEntity(this.selectedEntity, entityName);
					}
					
					batch.CommitIfNonEmpty();
				}
				this.SetCurrentRecordViewModel(record);
			}
		}

		/// <summary>
		/// Any failure, whether in reading HeroDisguiseAvailable or in converting it to bool,
		/// excludes the record.
		/// </summary>
		public static bool IsHeroOutfit(Record record)
		{
			if (record.MasterRecordType != "Outfit")
			{
				return false;
			}
			var result = record.AccessProperty("HeroDisguiseAvailable");
			if (result.HasFailed)
			{
				return false;
			}
			var boolResult = result.Payload.ValueAsBool();
			if (boolResult.HasFailed)
			{
				return false;
			}
			return boolResult.Payload;
		}
	}
}
