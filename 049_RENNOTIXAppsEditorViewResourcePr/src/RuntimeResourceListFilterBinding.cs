/*
 * Keeps a data-view row filter and a live-queue filter in step with a resource profiler toolbar.
 * The toolbar holds an owner menu, a target platform menu, template root and streaming state combo
 * boxes, a substring text box and five on/off conditions. Every control event or property set
 * rebuilds one filter expression from the current choices and the columns the model has, passes it
 * to the model, and raises FilterChanged. The combo box items come from the partition columns of
 * the diff list and are rebuilt when those columns change. The constructor stores every control
 * and the service before the initializers run, because those initializers already set filters
 * through the property setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.BudgetIcons;
using RENNOTIX.ToolsBase.Controls;


namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Owns the event subscriptions on the controls, the service's diff list and the model;
	/// DisposeManagedResources removes them and drops every reference, so the binding cannot be
	/// used after disposal.
	/// </summary>
	sealed class RuntimeResourceListFilterBinding :
		ManagedStrictDisposable
	{
		/// <summary>
		/// Byte size below which a row counts as small; 0x200 is 512, so with the toggle on, a file
		/// of 511 bytes in every version column is hidden.
		/// </summary>
		public const int SMALL_FILES_THRESHOLD =
			0x200;

		/// <summary>
		/// Raised after each rebuild caused by a user choice or a toggle, but not by the
		/// column-change handlers, which only reapply the expression.
		/// </summary>
		public event System.Action FilterChanged;

		/// <summary>
		/// Starts as no streaming state and no template root, which are the IDs carried by
		/// nonStreamableItem and noTemplateRootItem.
		/// </summary>
		readonly ObservableProperty<Partition> selectedPartition =
			new ObservableProperty<Partition>(
				new Partition(
					EntityID.Empty,
					null));

		readonly SimpleCondition filterSmallFiles =
			new SimpleCondition(null);

		readonly SimpleCondition filterUnassignedFiles =
			new SimpleCondition(null);

		readonly SimpleCondition filterModuleOnlyFiles =
			new SimpleCondition(null);

		readonly SimpleCondition filterLoadedFiles =
			new SimpleCondition(null);

		readonly SimpleCondition filterGlobalFiles =
			new SimpleCondition(null);

		/// <summary>
		/// The default and "All" items are fixed instances; UpdateSelector always puts the default
		/// item at index 0 and the "All" item at index 1 of the rebuilt lists.
		/// </summary>
		readonly EntityListItem noTemplateRootItem =
			new EntityListItem("None", null);

		readonly EntityListItem allTemplateRootsItem =
			new EntityListItem("All", Partition.AnyEntityID);

		readonly EntityListItem nonStreamableItem =
			new EntityListItem("Non-streamable", EntityID.Empty);

		readonly EntityListItem allStreamingStatesItem =
			new EntityListItem("All", Partition.AnyEntityID);

		readonly ObservableProperty<TargetPlatform> targetPlatformFilter =
			new ObservableProperty<TargetPlatform>();

		readonly ObservableProperty<RuntimeResourceOwner> ownerFilter =
			new ObservableProperty<RuntimeResourceOwner>();

		/// <summary>
		/// Set while PartitionFilter changes both combo boxes, so their SelectedIndexChanged
		/// handlers skip the rebuild until both selections are in place.
		/// </summary>
		readonly ScopeFlag settingSelectedPartition =
			new ScopeFlag();

		public RuntimeResourceListFilterBinding(
			RuntimeResourceService service,
			RuntimeResourceListFilter model,
			ToolStripDropDownButton ownerSelector,
			ToolStripDropDownButton targetPlatformSelector,
			RefreshableToolStripComboBox templateRootSelector,
			ToolStripTextBox substringFilterTextBox,
			RefreshableToolStripComboBox streamingStateSelector)
		{
			this.service = service;
			this.model = model;
			this.ownerSelector = ownerSelector;
			this.targetPlatformSelector = targetPlatformSelector;
			this.templateRootSelector = templateRootSelector;
			this.substringFilterTextBox = substringFilterTextBox;
			this.streamingStateSelector = streamingStateSelector;

			// Subscriptions are made before the initializers, but item clicks and index changes
			// only come later from the user or from the PartitionFilter setter, which guards them.
			targetPlatformSelector.DropDownItemClicked +=
				targetPlatformSelector_DropDownItemClicked;

			ownerSelector.DropDownItemClicked +=
				ownershipFilterSelector_DropDownItemClicked;

			streamingStateSelector.SelectedIndexChanged +=
				streamingStateSelector_SelectedIndexChanged;

			templateRootSelector.SelectedIndexChanged +=
				templateRootSelector_SelectedIndexChanged;

			substringFilterTextBox.KeyDown +=
				substringFilterTextBox_OnKeyDown;

			filterSmallFiles.Changed += OnFilterToggleChanged;
			filterUnassignedFiles.Changed += OnFilterToggleChanged;
			filterModuleOnlyFiles.Changed += OnFilterToggleChanged;
			filterLoadedFiles.Changed += OnFilterToggleChanged;
			filterGlobalFiles.Changed += OnFilterToggleChanged;

			// Order matters: the platform initializer sets the PC platform through the setter and
			// thus builds the first filter, and the partition initializer must add its fixed items
			// before it selects them.
			InitializeOwnerSelector();
			InitializeTargetPlatformSelector();
			InitializePartitionSelectors();
		}

		public SimpleCondition FilterSmallFiles { get { return filterSmallFiles; } }
		/// <summary>
		/// Returns 512 when the toggle is on and 0 otherwise; the expression builder treats 0 as no
		/// size clause.
		/// </summary>
		public long SmallFilesThreshold { get { return filterSmallFiles.Value ? SMALL_FILES_THRESHOLD : 0; } }

		public SimpleCondition FilterUnassignedFiles { get { return filterUnassignedFiles; } }
		public SimpleCondition FilterModuleOnlyFiles { get { return filterModuleOnlyFiles; } }
		public SimpleCondition FilterLoadedFiles { get { return filterLoadedFiles; } }
		public SimpleCondition FilterGlobalFiles { get { return filterGlobalFiles; } }

		string substringFilter;

		public string SubstringFilter
		{
			get
			{
				return substringFilter;
			}
			// Rebuilds on every set, even when the text is unchanged, and an empty or null value
			// removes the substring clause.
			set
			{
				substringFilter = value;

				UpdateFilter();
				RaiseFilterChanged();
			}
		}

		public RuntimeResourceOwner OwnerFilter
		{
			get
			{
				return ownerFilter;
			}
			// Ignores a set to the current owner; null means any owner and adds no owner clause to
			// either filter.
			set
			{
				if (ownerFilter.Value != value)
				{
					ownerFilter.Value = value;

					ownerSelector.Text = OwnerFilterName;
					ownerSelector.Image = OwnerFilterIcon;

					UpdateFilter();
					RaiseFilterChanged();
				}
			}
		}

		public event ValueChangedHandler<
				RuntimeResourceOwner> OwnerFilterChanged
		{
			add
			{
				ownerFilter.ValueChanged +=
					value;
			}
			remove
			{
				ownerFilter.ValueChanged -=
					value;
			}
		}

		internal const string ANY_OWNER_TEXT =
			"Any";

		public string OwnerFilterName
		{
			get
			{
				if (OwnerFilter == null)
					return ANY_OWNER_TEXT;

				return OwnerFilter.ShortName;
			}
		}

		public Image OwnerFilterIcon
		{
			get
			{
				if (OwnerFilter == null)
					return Singleton<IconMap>.Instance.AllRuntimeResourceOwnersIcon;

				return Singleton<IconMap>.Instance[OwnerFilter.ID];
			}
		}

		public Partition PartitionFilter
		{
			get
			{
				return selectedPartition;
			}
			// Both selectors are checked before anything changes; if either ID is missing, the
			// call fails in debug and leaves the selection and filter as they were.
			set
			{
				var streamingStateIndex =
					ListUtil.IndexOf(
						streamingStateSelector.Items,
						info => ((EntityListItem)info).EntityID == value.StreamingStateID);

				if (streamingStateIndex == -1)
				{
					G2Debug.Fail(string.Format(
						"Attempted to select streaming state {0} not in list.",
						value));
					return;
				}

				var templateRootIndex = ListUtil.IndexOf(
					templateRootSelector.Items,
					info => ((EntityListItem)info).EntityID == value.TemplateRootID);

				if (templateRootIndex == -1)
				{
					G2Debug.Fail(string.Format(
						"Attempted to select template root {0} not in list.",
						value));
					return;
				}

				// The two index changes are made under the scope flag, so the filter is rebuilt
				// once afterwards instead of once per combo box with a half-changed partition.
				using (settingSelectedPartition.Set())
				{
					templateRootSelector.SelectedIndex = templateRootIndex;
					streamingStateSelector.SelectedIndex = streamingStateIndex;
				}

				// Reads the partition back from the combo boxes rather than using value, so the
				// stored partition is made of the item IDs actually shown.
				UpdatePartitionFilter();
			}
		}

		public event ValueChangedHandler<
				Partition> PartitionFilterChanged
		{
			add
			{
				selectedPartition.ValueChanged +=
					value;
			}
			remove
			{
				selectedPartition.ValueChanged -=
					value;
			}
		}

		public string PartitionFilterName
		{
			get
			{
				return service.FormatPartition(PartitionFilter);
			}
		}

		public TargetPlatform TargetPlatformFilter
		{
			get
			{
				return targetPlatformFilter;
			}
			// Ignores a set to the current platform; otherwise updates the button text and icon,
			// then rebuilds both filters.
			set
			{
				if (targetPlatformFilter.Value != value)
				{
					targetPlatformFilter.Value = value;

					targetPlatformSelector.Text = value.Name;
					targetPlatformSelector.Image = Singleton<IconMap>.Instance[value.ID];

					UpdateFilter();
					RaiseFilterChanged();
				}
			}
		}

		public event ValueChangedHandler<
				TargetPlatform> TargetPlatformFilterChanged
		{
			add
			{
				targetPlatformFilter .ValueChanged +=
					value;
			}
			remove
			{
				targetPlatformFilter.ValueChanged -=
					value;
			}
		}

		internal bool SmallFilesThresholdActive
		{
			get { return SmallFilesThreshold > 0; }
		}

		internal bool SubstringFilterActive
		{
			get { return !string.IsNullOrEmpty(substringFilter); }
		}

		bool FilterUnassignedFilesActive
		{
			get { return filterUnassignedFiles.Value; }
		}

		void ownershipFilterSelector_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The "Any" item carries a null Tag, so clicking it clears the owner filter.
			OwnerFilter = (RuntimeResourceOwner)e.ClickedItem.Tag;
		}

		void targetPlatformSelector_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			TargetPlatformFilter = (TargetPlatform)e.ClickedItem.Tag;
		}

		void templateRootSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skipped while the PartitionFilter setter is changing both combo boxes; that setter
			// rebuilds once at the end.
			if (settingSelectedPartition)
				return;

			UpdatePartitionFilter();
		}

		void streamingStateSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (settingSelectedPartition)
				return;

			UpdatePartitionFilter();
		}

		void substringFilterTextBox_OnKeyDown(object sender,
			KeyEventArgs e)
		{
			// Only an unmodified Return commits the text, so typing alone never refilters the
			// list.
			if (!e.Alt && !e.Control && !e.Shift)
			{
				if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
				{
					SubstringFilter =
						substringFilterTextBox.Text;
					// Marks the key as handled once the typed text is committed as the substring
					// filter.
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Stores the partition from the combo boxes first, because the expression builder reads
		/// PartitionFilter.
		/// </summary>
		void UpdatePartitionFilter()
		{
			StoreSelectedPartition();
			UpdateFilter();
			RaiseFilterChanged();
		}

		void UpdateFilter()
		{
			UpdateFilter(model.Columns);
		}

		/// <summary>
		/// The columns are passed in, so a column that is about to be removed can be left out
		/// before the table loses it.
		/// </summary>
		void UpdateFilter(IEnumerable<DataColumn> columns)
		{
			var filterExpression = GetDataViewFilterExpression(
				columns);

			using (Operation.Start("Setting resource profiler filter"))
				model.SetFilter(filterExpression);

			// The live queue gets only the platform and owner; the other toggles and the substring
			// act on the data view alone.
			service.LiveManager.SetQueueFilters(
				TargetPlatformFilter.ID,
				OwnerFilter == null ? null : (RuntimeResourceOwnerID?)OwnerFilter.ID);
		}

		/// <summary>
		/// Every clause after the first is joined with AND, and a clause is added only if its
		/// columns are in validColumns, so the expression names only columns that exist. Example:
		/// platform 3 with no owner and every toggle off gives "[TARGET_PLATFORM column] = 3" plus
		/// any partition clause.
		/// </summary>
		string GetDataViewFilterExpression(
			IEnumerable<DataColumn> validColumns)
		{
			// With no platform column the method returns null and the model receives null instead
			// of an expression.
			if (!ContainsColumn(
				validColumns,
				RuntimeResourceList.TARGET_PLATFORM))
			{
				return null;
			}

			var filterBuilder =
				new StringBuilder();

			filterBuilder.AppendFormat(
				"[{0}] = {1}",
				RuntimeResourceList.TARGET_PLATFORM,
				(int) TargetPlatformFilter.ID);

			if (OwnerFilter != null)
			{
				filterBuilder.AppendFormat(
					" AND [{0}] = {1}",
					RuntimeResourceList.OWNER,
					(int)OwnerFilter.ID);
			}

			if (filterLoadedFiles.Value &&
				ContainsColumn(
					validColumns,
					RuntimeResourceNode.LOAD_STATE.Name))
			{
				// Hides rows whose resource was packed successfully.
				filterBuilder.AppendFormat(
					" AND [{0}] <> {1}",
					RuntimeResourceNode.LOAD_STATE.Name,
					(int) LoadState.Loaded);
			}

			if (filterModuleOnlyFiles.Value &&
				ContainsColumn(
					validColumns,
					RuntimeResourceNode.COUNT.Name))
			{
				filterBuilder.AppendFormat(
					" AND ([{0}] <> {1} OR [{0}] IS NOT NULL)",
					RuntimeResourceNode.COUNT.Name,
					0);
			}

			if (filterGlobalFiles.Value &&
				ContainsColumn(
					validColumns,
					RuntimeResourceNode.GLOBAL.Name))
			{
				// Keeps only rows whose global flag is False when the global toggle is on.
				filterBuilder.AppendFormat(
					" AND ([{0}] = False)",
					RuntimeResourceNode.GLOBAL.Name);
			}

			// Partition columns are boolean membership columns; a row stays if it is True in at
			// least one column that matches the selected partition.
			var partitionColumns = validColumns.Where(IsPartitionColumn);

			if (partitionColumns.Any())
			{
				// Using a set keeps a column that passes both tests from being listed twice in the
				// OR.
				var columnExpressions = new Set<DataColumn>();

				columnExpressions.AddRange(
					partitionColumns.Where(IsCurrentPartitionColumn));

				// Also keeps the non-streamable columns of the same template root, whatever
				// streaming state is selected.
				columnExpressions.AddRange(
					partitionColumns.Where(IsNonStreamableCurrentPartitionColumn));

				filterBuilder.Append(" AND (");

				if (columnExpressions.Count > 0)
				{
					filterBuilder.Append(
						StringUtil.Join(
							" OR ",
							columnExpressions.Select(
								column => string.Format(
									"[{0}] = True",
									column.ColumnName))));
				}
				else
				{
					// When partition columns exist but none match, "False" hides every row instead
					// of leaving an empty clause.
					filterBuilder.Append(
						"False");
				}

				filterBuilder.Append(")");
			}

			// Any existing versioned size column at or above the threshold keeps the row; versions
			// whose size column is missing are skipped.
			if (SmallFilesThresholdActive)
			{
				var expressionBuilder =
					new StringBuilder();

				var appendImplicitAnd =
					true;

				foreach (DataVersion version in
					Enum.GetValues(typeof(DataVersion)))
				{
					var columnName =
						DiffRuntimeResourceNode.GetVersionedFieldName(
							RuntimeResourceNode.FILESIZE.Name,
							version);

					if (ContainsColumn(
						validColumns,
						columnName))
					{
						// appendImplicitAnd stays true until the first clause is written, so " OR
						// " goes only between clauses.
						if (!appendImplicitAnd)
						{
							expressionBuilder.AppendFormat(
								" OR ");
						}

						// Note that row filter expressions
						// always use 64-bit values, regardless of
						// the heuristics in the expression evaluator.

						expressionBuilder.AppendFormat(
							"CONVERT([{0}], System.Int64) >= {1}",
							columnName,
							SmallFilesThreshold);

						appendImplicitAnd = false;
					}
				}

				// If no versioned size column exists, no size clause is added at all.
				if (expressionBuilder.Length > 0)
				{
					filterBuilder.Append(" AND (")
						.Append(expressionBuilder)
						.Append(")");
				}
			}

			// Joins "null or zero" tests for every existing pool and version column with AND, then
			// negates the whole, so a row is hidden only when all of them are null or zero.
			// Example: two pools with two versions give four tests, and a row with a value of 5 in
			// one of them stays.
			if (FilterUnassignedFilesActive)
			{
				var expressionBuilder =
					new StringBuilder();

				var appendImplicitAnd =
					true;

				foreach (PoolID poolId in
					TargetPlatformFilter.Pools)
				{
					foreach (DataVersion version in
						Enum.GetValues(typeof(DataVersion)))
					{
						var columnName =
							DiffRuntimeResourceNode.GetVersionedFieldName(
								poolId.ToString(),
								version);

						if (ContainsColumn(
							validColumns,
							columnName))
						{
							if (!appendImplicitAnd)
							{
								expressionBuilder.AppendFormat(
									" AND ");
							}

							// Note that row filter expressions
							// always use 64-bit values, regardless of
							// the heuristics in the expression evaluator.

							expressionBuilder.AppendFormat(
								"([{0}] IS NULL OR CONVERT([{0}], System.Int64) = 0)",
								columnName);

							appendImplicitAnd = false;
						}
					}
				}

				if (expressionBuilder.Length > 0)
				{
					filterBuilder.Append(" AND NOT (")
						.Append(expressionBuilder)
						.Append(")");
				}
			}

			// Matches the substring anywhere in the ID converted to text; the leading and trailing
			// '*' are LIKE wildcards.
			if (SubstringFilterActive)
			{
				filterBuilder.AppendFormat(
					" AND CONVERT([{0}], System.String) LIKE '*{1}*'",
					RuntimeResourceList.ID,
					EscapeColumnExpressionLikeString(
						substringFilter));
			}

			return filterBuilder.ToString();
		}

		static bool ContainsColumn(
			IEnumerable<DataColumn> validColumns,
			string fieldName)
		{
			return validColumns.Any(
				column => column.ColumnName == fieldName);
		}

		/// <summary>
		/// Escapes input for a quoted LIKE pattern: the wildcards '%' and '*' and the brackets are
		/// wrapped in brackets, and a single quote is doubled to stay inside the literal. Example:
		/// a*b'c becomes a[*]b''c.
		/// </summary>
		static string EscapeColumnExpressionLikeString(
			string substringFilter)
		{
			var stringBuilder =
				new StringBuilder();

			foreach (char c in substringFilter)
			{
				switch (c)
				{
					case '%':
					case '*':
					case '[':
					case ']':
						stringBuilder.Append("[").Append(c).Append("]");
						break;
					case '\'':
						stringBuilder.Append("''");
						break;
					// '&' and the backslash have no special meaning here and are copied unchanged.
					case '&':
					case '\\':
					default:
						stringBuilder.Append(c);
						break;
				}
			}

			return stringBuilder.ToString();
		}

		static bool IsPartitionColumn(DataColumn column)
		{
			DataVersion version;
			// A column is a partition column when the list can map it to a partition; the version
			// result is not needed here.
			return RuntimeResourceList.GetColumnPartition(column, out version) != null;
		}

		/// <summary>
		/// Only called on columns that passed IsPartitionColumn, so the partition returned is not
		/// null here; only New-version columns count.
		/// </summary>
		bool IsCurrentPartitionColumn(DataColumn column)
		{
			DataVersion version;
			return RuntimeResourceList.GetColumnPartition(column, out version).IsWildcardMatch(PartitionFilter)
				&& version == DataVersion.New;
		}

		bool IsNonStreamableCurrentPartitionColumn(DataColumn column)
		{
			// Same test, but against the selected template root with the streaming state set to
			// empty, the ID used for non-streamable.
			var partitionFilter = new Partition(EntityID.Empty, PartitionFilter.TemplateRootID);
			DataVersion version;
			return RuntimeResourceList.GetColumnPartition(column, out version).IsWildcardMatch(partitionFilter)
				&& version == DataVersion.New;
		}

		#region GUI Control Initialization

		void InitializeOwnerSelector()
		{
			ToolStripItem anyOwner =
				new ToolStripMenuItem(
					ANY_OWNER_TEXT,
					Singleton<IconMap>.Instance.AllRuntimeResourceOwnersIcon);
			// A null Tag on the "Any" item maps to a null owner filter in the click handler.
			anyOwner.Tag = null;
			ownerSelector.DropDownItems.Add(anyOwner);

			foreach (var runtimeResourceOwner in
				Singleton<RuntimeResourceOwnerFactory>.Instance.Owners)
			{
				var owner = runtimeResourceOwner;
				var ownerItem =
					new ToolStripMenuItem(
						owner.Name,
						Singleton<IconMap>.Instance[owner.ID]);
				ownerItem.Tag =
					owner;
				ownerSelector.DropDownItems.Add(ownerItem);
			}

			// Sets the button to match "Any" directly instead of through the setter, so no filter
			// is built here.
			ownerSelector.Text = ANY_OWNER_TEXT;
			ownerSelector.Image = Singleton<IconMap>.Instance.AllRuntimeResourceOwnersIcon;;
		}

		void InitializeTargetPlatformSelector()
		{
			foreach (var runtimeTargetPlatform in
				Singleton<TargetPlatformFactory>.Instance.All)
			{
				var platform = runtimeTargetPlatform;
				var platformItem =
					new ToolStripMenuItem(
						platform.Name,
						Singleton<IconMap>.Instance[platform.ID]);

				platformItem.Tag =
					platform;

				targetPlatformSelector.DropDownItems.Add(platformItem);

				// Selecting PC goes through the setter, which updates the button and builds the
				// first filter; if no platform has that ID, none is selected here.
				if (platform.ID == TargetPlatformID.PC)
				{
					TargetPlatformFilter = platform;
				}
			}
		}

		void InitializePartitionSelectors()
		{
			((System.Collections.Specialized.INotifyCollectionChanged)service.DiffManager.List.PartitionColumns).CollectionChanged +=
				service_DiffManager_List_PartitionColumns_CollectionChanged;
			service.DiffManager.List.DataColumnCollectionChanging +=
				service_DiffManager_List_DataColumnCollectionChanging;
			model.ColumnCollectionChanged +=
				filteredView_Table_Columns_CollectionChanged;

			streamingStateSelector.Items.Add(nonStreamableItem);
			streamingStateSelector.Items.Add(allStreamingStatesItem);

			templateRootSelector.Items.Add(noTemplateRootItem);
			templateRootSelector.Items.Add(allTemplateRootsItem);

			// Selects nonStreamableItem and noTemplateRootItem, the only items present at this
			// point, and builds the first partition filter.
			PartitionFilter = new Partition(EntityID.Empty, null);

			// Set last, so partition column changes arriving earlier do not rebuild the combo
			// boxes.
			partitionSelectorsInitialized = true;
		}

		void service_DiffManager_List_PartitionColumns_CollectionChanged(
			object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// A move does not change which entity IDs exist, and the items are sorted by name
			// anyway, so only other actions rebuild the lists.
			if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
			{
				UpdatePartitionSelectors();
			}
		}

		void StoreSelectedPartition()
		{
			// With nothing selected, these fall back to the same IDs as the default items.
			EntityID streamingStateID =
				streamingStateSelector.SelectedItem != null ?
				((EntityListItem)streamingStateSelector.SelectedItem).EntityID :
				EntityID.Empty;

			EntityID templateRootID =
				templateRootSelector.SelectedItem != null ?
				((EntityListItem)templateRootSelector.SelectedItem).EntityID :
				null;

			selectedPartition.Value = new Partition(streamingStateID, templateRootID);
		}

		internal void UpdatePartitionSelectors()
		{
			if (!partitionSelectorsInitialized)
				return;

			UpdateSelector(streamingStateSelector, nonStreamableItem, allStreamingStatesItem,
				partition => partition.StreamingStateID);
			UpdateSelector(templateRootSelector, noTemplateRootItem, allTemplateRootsItem,
				partition => partition.TemplateRootID);
		}

		void UpdateSelector(RefreshableToolStripComboBox selector,
			EntityListItem defaultItem, EntityListItem allItem, Func<Partition, EntityID> getEntity)
		{
			// Seeded with the default ID so that ID is never listed twice; the later Where takes
			// it out again before sorting.
			var entityIDs =
				new List<EntityID>(new[] { defaultItem.EntityID });

			DataVersion version;

			foreach (DataColumn column in
				service.DiffManager.List.PartitionColumns)
			{
				var entityID =
					getEntity(
						RuntimeResourceList.GetColumnPartition(
								column,
								out version));

				// Only New-version columns add entities, and each entity ID is listed once.
				if (version == DataVersion.New && !entityIDs.Contains(entityID))
					entityIDs.Add(entityID);
			}

			var items =
				new List<EntityListItem>();

			foreach (var entityID in
				entityIDs.Where(entityID => entityID != defaultItem.EntityID))
			{
				var item =
					new EntityListItem(
						service.FormatStreamingStateID(entityID),
						entityID);

				items.Add(item);
			}

			// Items sort by name, then the default and "All" items go first in that order.
			items.Sort();
			items.Insert(0, defaultItem);
			items.Insert(1, allItem);

			// Keeps the current selection if its ID is still listed; otherwise it falls back to
			// the default item.
			var selectedItem =
				items.SingleOrDefault(item => item.EntityID == getEntity(PartitionFilter)) ??
				defaultItem;

			// Returns without touching the control when the items and selection are unchanged, so
			// an unrelated column change does not reset the combo box.
			if (selectedItem.EntityID == getEntity(PartitionFilter) &&
				((IEnumerable)selector.Items).Cast<EntityListItem>().SequenceEqual(items))
			{
				return;
			}

			selector.ReplaceItems(items.ToArray(), selectedItem);
		}

		void service_DiffManager_List_DataColumnCollectionChanging(
			object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			// Runs before the column leaves, so the filter is reapplied without it and the
			// expression never names a removed column.
			if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
			{
				UpdateFilter(
					from column in model.Columns.Cast<DataColumn>()
					where (column != e.Element)
					select column);
			}
		}

		void filteredView_Table_Columns_CollectionChanged(
			object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			G2Debug.Assert(e.Action != System.ComponentModel.CollectionChangeAction.Refresh);

			// Only additions rebuild here, so the new column's clauses can join the expression;
			// removals are handled in the changing handler.
			if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
			{
				UpdateFilter();
			}
		}

		void OnFilterToggleChanged(
			Condition sender)
		{
			UpdateFilter();
			RaiseFilterChanged();
		}

		void RaiseFilterChanged()
		{
			// The event is null when nothing has subscribed.
			if (FilterChanged != null)
				FilterChanged();
		}

		protected override void DisposeManagedResources()
		{
			// A second dispose returns here before anything is unsubscribed again.
			if (IsDisposed)
				return;

			((System.Collections.Specialized.INotifyCollectionChanged)service.DiffManager.List.PartitionColumns).CollectionChanged -=
				new System.Collections.Specialized.NotifyCollectionChangedEventHandler(
					service_DiffManager_List_PartitionColumns_CollectionChanged);
			service.DiffManager.List.DataColumnCollectionChanging -=
				service_DiffManager_List_DataColumnCollectionChanging;

			if (model != null)
			{
				model.ColumnCollectionChanged -=
					filteredView_Table_Columns_CollectionChanged;
			}

			targetPlatformSelector.DropDownItemClicked -=
				targetPlatformSelector_DropDownItemClicked;
			// Each control is unsubscribed before its reference is dropped; after this, any use of
			// the binding would dereference null.
			targetPlatformSelector = null;

			ownerSelector.DropDownItemClicked -=
				ownershipFilterSelector_DropDownItemClicked;
			ownerSelector = null;

			streamingStateSelector.SelectedIndexChanged -=
				streamingStateSelector_SelectedIndexChanged;
			streamingStateSelector = null;

			templateRootSelector.SelectedIndexChanged -=
				templateRootSelector_SelectedIndexChanged;
			templateRootSelector = null;

			substringFilterTextBox.KeyDown -=
				substringFilterTextBox_OnKeyDown;
			substringFilterTextBox = null;

			model = null;

			service = null;
		}

		#endregion

		#region EntityListItem
		/// <summary>
		/// Combo box entry pairing a display name with an entity ID; the combo box shows it through
		/// ToString.
		/// </summary>
		private sealed class EntityListItem
			: IComparable<EntityListItem>
		{
			readonly string name;
			readonly EntityID entityID;

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
			public EntityListItem(string name, EntityID entityID)
			{
				this.entityID = entityID;
				this.name = name;
			}

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
			public string Name { get { return name; } }

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
			public EntityID EntityID { get { return entityID; } }

			public override string ToString()
			{
				return name;
			}

			/// <summary>
			/// Equal when both ID and name match; UpdateSelector uses this in SequenceEqual to
			/// decide whether the items must be replaced.
			/// </summary>
			public override bool Equals(object obj)
			{
				var rhs = obj as EntityListItem;

				return rhs != null &&
					entityID == rhs.entityID &&
					name == rhs.name;
			}

			public override int GetHashCode()
			{
				var hasher = new Hasher();

				hasher.AppendObject(entityID);
				hasher.Append(name);

				return hasher.Value;
			}


			/// <summary>
			/// Orders items by name only; used by the sort in UpdateSelector.
			/// </summary>
			public int CompareTo(
				EntityListItem other)
			{
				return name.CompareTo(other.name);
			}
		}
		#endregion

		RuntimeResourceService service;
		RuntimeResourceListFilter model;

		ToolStripDropDownButton ownerSelector;
		ToolStripDropDownButton targetPlatformSelector;
		RefreshableToolStripComboBox templateRootSelector;
		ToolStripTextBox substringFilterTextBox;
		RefreshableToolStripComboBox streamingStateSelector;
		/// <summary>
		/// Stays false until the fixed items are added and the first partition is selected.
		/// </summary>
		bool partitionSelectorsInitialized;
	}
}
