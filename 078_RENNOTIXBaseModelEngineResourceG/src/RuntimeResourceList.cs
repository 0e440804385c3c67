using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The runtime resources of a graph, one table row an item: its ID, target platform and owner,
	/// then one column a metric the items have reported. Budget totals are kept over the table.
	/// Between BeginInit and EndInit no collection events are raised; EndInit raises one Reset.
	/// </summary>
	public sealed class RuntimeResourceList : IDisposable
	{
		public const string ID = "ID";

		public const string TARGET_PLATFORM = "TargetPlatform";

		public const string OWNER = "Owner";

		/// <summary>
		/// The group of the columns that tell whether a resource is part of a partition.
		/// </summary>
		public const string PARTITION_COLUMN_GROUP_NAME = "Partitions";

		/// <summary>
		/// Diff columns are named after their field with this suffix.
		/// </summary>
		private const string DIFF_FIELD_NAME_SUFFIX = " (diff)";

		private const int NON_DATA_COLUMN_COUNT = 3;

		private const string METRIC_PROPERTY = "Metric";

		private const string HIDDEN_PROPERTY = "Hidden";

		private const string DESCRIPTION_PROPERTY = "Description";

		private const string GROUP_NAME_PROPERTY = "GroupName";

		private const string PARTITION_PROPERTY = "Partition";

		private const string VERSION_PROPERTY = "Version";

		/// <summary>
		/// The partitions of a resource that has none: the default partition alone.
		/// </summary>
		public static readonly IList<Partition> defaultPartitionsValue = new Partition[] { new Partition(EntityID.Empty, (EntityID)null) };

		private readonly DataTable table = new DataTable("RuntimeResources");

		private readonly List<IRuntimeResourceListItem> items = new List<IRuntimeResourceListItem>();

		private readonly Dictionary<ResourceID, DataRow> rows = new Dictionary<ResourceID, DataRow>();

		private readonly Dictionary<ResourceID, IRuntimeResourceListItem> itemsByID = new Dictionary<ResourceID, IRuntimeResourceListItem>();

		private readonly TotalsMatrix totals;

		private int initCount;

		private readonly ObservableCollection<DataColumn> partitionColumns = new ObservableCollection<DataColumn>();

		public RuntimeResourceList()
		{
			this.table.Columns.Add(ID, typeof(ResourceID));
			this.table.Columns.Add(TARGET_PLATFORM, typeof(TargetPlatformID));
			this.table.Columns.Add(OWNER, typeof(RuntimeResourceOwnerID));
			this.totals = new TotalsMatrix(this.table, NON_DATA_COLUMN_COUNT);
			this.table.Columns.CollectionChanged += table_Columns_CollectionChanged;
		}

		/// <summary>
		/// Raised before a column leaves the table.
		/// </summary>
		public event CollectionChangeEventHandler DataColumnCollectionChanging;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public event EventHandler Initializing;

		public event EventHandler Initialized;

		public IEnumerable<IRuntimeResourceListItem> Items
		{
			get { return this.items; }
		}

		public int Count
		{
			get { return this.items.Count; }
		}

		public ITotalsMatrix Totals
		{
			get { return this.totals; }
		}

		/// <summary>
		/// The item of the ID; or null when the list has none.
		/// </summary>
		public IRuntimeResourceListItem this[ResourceID id]
		{
			get
			{
				IRuntimeResourceListItem item;
				return this.itemsByID.TryGetValue(id, out item) ? item : null;
			}
		}

		/// <summary>
		/// The value as a metric: a missing value is the typed null of its type.
		/// </summary>
		public static object GetMetricValue<T>(T value)
		{
			return value != null ? (object)value : TypedNull<T>.Value;
		}

		/// <summary>
		/// The value as a metric: a missing value is the typed null of its value type.
		/// </summary>
		public static object GetMetricValue<T>(T? value) where T : struct
		{
			return value.HasValue ? (object)value.Value : TypedNull<T>.Value;
		}

		public static void SetColumnMetric(DataColumn column, MetricDescription metricDescription)
		{
			column.ExtendedProperties[METRIC_PROPERTY] = metricDescription;
		}

		public static void SetHidden(DataColumn column, bool hidden)
		{
			column.ExtendedProperties[HIDDEN_PROPERTY] = hidden;
		}

		public static void SetColumnDescription(DataColumn column, string description)
		{
			column.ExtendedProperties[DESCRIPTION_PROPERTY] = description;
		}

		public static void SetColumnGroupName(DataColumn column, string groupName)
		{
			column.ExtendedProperties[GROUP_NAME_PROPERTY] = groupName;
		}

		public static string GetNonDiffFieldName(string fieldName)
		{
			return fieldName.EndsWith(DIFF_FIELD_NAME_SUFFIX) ? fieldName.Substring(0, fieldName.Length - DIFF_FIELD_NAME_SUFFIX.Length) : fieldName;
		}

		public void BeginInit()
		{
			if (this.initCount++ == 0)
			{
				if (this.Initializing != null)
				{
					this.Initializing(this, EventArgs.Empty);
				}
				this.table.BeginInit();
			}
		}

		public void EndInit()
		{
			if (--this.initCount == 0)
			{
				this.table.EndInit();
				RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				if (this.Initialized != null)
				{
					this.Initialized(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Adds an item with its initial metrics; its ID must not be in the list yet.
		/// </summary>
		public void Add(IRuntimeResourceListItem item)
		{
			DataRow row = this.table.NewRow();
			row[ID] = item.ID;
			string platform = item.ID.PlatformFromExtension;
			if (!string.IsNullOrEmpty(platform))
			{
				row[TARGET_PLATFORM] = Singleton<TargetPlatformFactory>.Instance[platform].ID;
				row[OWNER] = Singleton<RuntimeResourceOwnerFactory>.Instance[item.ID].ID;
			}
			SetMetrics(row, item.GetInitialMetrics());
			this.rows.Add(item.ID, row);
			this.itemsByID.Add(item.ID, item);
			this.items.Add(item);
			this.table.Rows.Add(row);
			row.AcceptChanges();
			item.RuntimeResourceListItemChanged += item_RuntimeResourceListItemChanged;
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
		}

		public bool Remove(IRuntimeResourceListItem item)
		{
			IRuntimeResourceListItem listed;
			if (!this.itemsByID.TryGetValue(item.ID, out listed) || listed != item)
			{
				return false;
			}
			DataRow row = this.rows[item.ID];
			item.RuntimeResourceListItemChanged -= item_RuntimeResourceListItemChanged;
			this.rows.Remove(item.ID);
			this.itemsByID.Remove(item.ID);
			this.items.Remove(item);
			this.table.Rows.Remove(row);
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
			return true;
		}

		public void Clear()
		{
			foreach (IRuntimeResourceListItem item in this.items)
			{
				item.RuntimeResourceListItemChanged -= item_RuntimeResourceListItemChanged;
			}
			this.items.Clear();
			this.rows.Clear();
			this.itemsByID.Clear();
			this.table.Clear();
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// The metrics the list holds for the ID, DBNull where unset.
		/// </summary>
		public Dictionary<MetricDescription, object> GetMetrics(ResourceID id)
		{
			DataRow row = this.rows[id];
			return GetMetricColumns().ToDictionary(column => (MetricDescription)column.ExtendedProperties[METRIC_PROPERTY], column => row[column]);
		}

		/// <summary>
		/// Every metric the list holds, each DBNull.
		/// </summary>
		public Dictionary<MetricDescription, object> GetEmptyMetrics()
		{
			return GetMetricColumns().ToDictionary(column => (MetricDescription)column.ExtendedProperties[METRIC_PROPERTY], column => (object)DBNull.Value);
		}

		/// <summary>
		/// The list owns its items and disposes them.
		/// </summary>
		public void Dispose()
		{
			List<IRuntimeResourceListItem> owned = new List<IRuntimeResourceListItem>(this.items);
			Clear();
			foreach (IRuntimeResourceListItem item in owned)
			{
				item.Dispose();
			}
			this.totals.Dispose();
			this.table.Dispose();
		}

		/// <summary>
		/// The columns ahead of the metric columns: ID, target platform and owner.
		/// </summary>
		public int NonDataColumnCount
		{
			get { return NON_DATA_COLUMN_COUNT; }
		}

		/// <summary>
		/// The columns of the table that stand for a partition (see SetColumnPartition), in the
		/// order they were added; the collection raises CollectionChanged as they come and go.
		/// </summary>
		public IEnumerable<DataColumn> PartitionColumns
		{
			get { return new ReadOnlyObservableCollection<DataColumn>(this.partitionColumns); }
		}

		public static void SetColumnPartition(DataColumn column, Partition partition, DataVersion version)
		{
			column.ExtendedProperties[PARTITION_PROPERTY] = partition;
			column.ExtendedProperties[VERSION_PROPERTY] = version;
			SetColumnGroupName(column, PARTITION_COLUMN_GROUP_NAME);
		}

		/// <summary>
		/// The partition the column stands for, with the data version it shows; null for any other
		/// column.
		/// </summary>
		public static Partition GetColumnPartition(DataColumn column, out DataVersion version)
		{
			object versionValue = column.ExtendedProperties[VERSION_PROPERTY];
			version = versionValue is DataVersion ? (DataVersion)versionValue : DataVersion.New;
			return column.ExtendedProperties[PARTITION_PROPERTY] as Partition;
		}

		public static bool IsHidden(DataColumn column)
		{
			object hidden = column.ExtendedProperties[HIDDEN_PROPERTY];
			return hidden is bool && (bool)hidden;
		}

		public static string GetColumnDescription(DataColumn column)
		{
			return column.ExtendedProperties[DESCRIPTION_PROPERTY] as string;
		}

		public static string GetColumnGroupName(DataColumn column)
		{
			return column.ExtendedProperties[GROUP_NAME_PROPERTY] as string;
		}

		public static bool IsDiffFieldName(string fieldName)
		{
			return fieldName.EndsWith(DIFF_FIELD_NAME_SUFFIX);
		}

		/// <summary>
		/// A view over the table, owned by the caller.
		/// </summary>
		public DataView CreateView()
		{
			return new DataView(this.table);
		}

		/// <summary>
		/// The number of items of the target platform.
		/// </summary>
		public int GetCount(TargetPlatformID platformID)
		{
			return this.table.Rows.Cast<DataRow>().Count(row => IsOfPlatform(row, platformID));
		}

		/// <summary>
		/// The number of items of the target platform in the load state.
		/// </summary>
		public int GetCount(TargetPlatformID platformID, LoadState state)
		{
			return this.table.Rows.Cast<DataRow>().Count(row => IsOfPlatform(row, platformID) && IsInState(row, state));
		}

		/// <summary>
		/// The number of items, of every target platform, in the load state.
		/// </summary>
		public int GetCount(LoadState state)
		{
			return this.table.Rows.Cast<DataRow>().Count(row => IsInState(row, state));
		}

		private static bool IsOfPlatform(DataRow row, TargetPlatformID platformID)
		{
			object platform = row[TARGET_PLATFORM];
			return platform is TargetPlatformID && (TargetPlatformID)platform == platformID;
		}

		private bool IsInState(DataRow row, LoadState state)
		{
			int index = this.table.Columns.IndexOf(RuntimeResourceNode.LOAD_STATE.Name);
			if (index == -1)
			{
				return false;
			}
			object value = row[index];
			return value is LoadState && (LoadState)value == state;
		}

		private void table_Columns_CollectionChanged(object sender, CollectionChangeEventArgs e)
		{
			DataColumn column = e.Element as DataColumn;
			if (e.Action == CollectionChangeAction.Add && column != null && column.ExtendedProperties.ContainsKey(PARTITION_PROPERTY))
			{
				this.partitionColumns.Add(column);
			}
			else if (e.Action == CollectionChangeAction.Remove && column != null)
			{
				this.partitionColumns.Remove(column);
			}
			else if (e.Action == CollectionChangeAction.Refresh)
			{
				this.partitionColumns.Clear();
				foreach (DataColumn each in this.table.Columns)
				{
					if (each.ExtendedProperties.ContainsKey(PARTITION_PROPERTY))
					{
						this.partitionColumns.Add(each);
					}
				}
			}
		}

		private IEnumerable<DataColumn> GetMetricColumns()
		{
			return this.table.Columns.Cast<DataColumn>().Where(column => column.ExtendedProperties.ContainsKey(METRIC_PROPERTY));
		}

		private void SetMetrics(DataRow row, Dictionary<MetricDescription, object> metrics)
		{
			foreach (KeyValuePair<MetricDescription, object> metric in metrics)
			{
				if (!this.table.Columns.Contains(metric.Key.Name))
				{
					this.table.Columns.Add(DataColumnFactory.CreateColumn(metric.Key));
				}
				row[metric.Key.Name] = metric.Value == null || metric.Value is ITypedNull ? DBNull.Value : metric.Value;
			}
		}

		private void item_RuntimeResourceListItemChanged(IRuntimeResourceListItem source, Dictionary<MetricDescription, object> metrics)
		{
			DataRow row = this.rows[source.ID];
			foreach (MetricDescription metric in metrics.Keys)
			{
				if (!this.table.Columns.Contains(metric.Name))
				{
					this.table.Columns.Add(DataColumnFactory.CreateColumn(metric));
				}
			}
			row.BeginEdit();
			SetMetrics(row, metrics);
			row.EndEdit();
			row.AcceptChanges();
		}

		private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (this.initCount == 0 && this.CollectionChanged != null)
			{
				this.CollectionChanged(this, e);
			}
		}
	}
}
