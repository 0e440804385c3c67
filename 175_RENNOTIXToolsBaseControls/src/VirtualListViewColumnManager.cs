using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Builds the column headers of a virtual ListViewEx from a columns provider and keeps the
	/// user's column widths, order and hidden columns. MappedColumnsProvider gives the row data
	/// of the shown columns in the order of the headers; ColumnVisibilityActions holds one
	/// checkable action per column that shows or hides it.
	/// </summary>
	internal sealed class VirtualListViewColumnManager : IDisposable
	{
		private readonly ListViewEx listView;
		private IColumnsProvider columnsProvider;
		private readonly Dictionary<string, int> widths = new Dictionary<string, int>();
		private List<string> order = new List<string>();
		private readonly HashSet<string> hidden = new HashSet<string>();
		private readonly ActionGroup columnVisibilityActions = new ActionGroup((string)null);
		private readonly MappedProvider mappedColumnsProvider;
		private bool rebuilding;

		public VirtualListViewColumnManager(ListViewEx listView)
		{
			this.listView = listView;
			mappedColumnsProvider = new MappedProvider(this);
			listView.ColumnWidthChanged += listView_ColumnWidthChanged;
			listView.ColumnReordered += listView_ColumnReordered;
			listView.ClientSizeChanged += listView_ClientSizeChanged;
		}

		public IColumnsProvider ColumnsProvider
		{
			get { return columnsProvider; }
			set
			{
				var mutable = columnsProvider as IMutableColumnsProvider;
				if (mutable != null)
					mutable.ColumnsChanged -= Rebuild;
				columnsProvider = value;
				mutable = columnsProvider as IMutableColumnsProvider;
				if (mutable != null)
					mutable.ColumnsChanged += Rebuild;
				Rebuild();
			}
		}

		public IColumnsProvider MappedColumnsProvider
		{
			get { return mappedColumnsProvider; }
		}

		public ActionGroup ColumnVisibilityActions
		{
			get { return columnVisibilityActions; }
		}

		/// <summary>
		/// Widths by column name, hidden columns included.
		/// </summary>
		public IDictionary<string, int> ColumnWidths
		{
			get
			{
				ReadHeaders();
				var result = new Dictionary<string, int>(widths);
				var names = AllNames;
				var constraints = columnsProvider == null ? new List<ColumnWidthConstraint>() : columnsProvider.GetColumnWidthConstraints().ToList();
				// Columns never shown get the width they would start with.
				foreach (string name in order.Where(n => !result.ContainsKey(n)))
				{
					int index = names.IndexOf(name);
					result[name] = index >= 0 && index < constraints.Count ? constraints[index].GetWidth(listView.Font) : 100;
				}
				return result;
			}
			set
			{
				widths.Clear();
				if (value != null)
					foreach (var pair in value)
						widths[pair.Key] = pair.Value;
				Rebuild();
			}
		}

		/// <summary>
		/// All column names in display order, hidden columns included.
		/// </summary>
		public IEnumerable<string> ColumnOrder
		{
			get
			{
				ReadHeaders();
				return order.ToList();
			}
			set
			{
				var names = AllNames;
				order = (value ?? Enumerable.Empty<string>()).Where(names.Contains).Distinct().ToList();
				Rebuild();
			}
		}

		public IEnumerable<string> HiddenColumns
		{
			get { return hidden.ToList(); }
			set
			{
				ReadHeaders();
				hidden.Clear();
				if (value != null)
					foreach (var name in value)
						hidden.Add(name);
				Rebuild();
			}
		}

		public void SetColumnVisible(string name, bool visible)
		{
			ReadHeaders();
			if (visible ? !hidden.Remove(name) : !hidden.Add(name))
				return;
			Rebuild();
		}

		private List<string> AllNames
		{
			get { return columnsProvider == null ? new List<string>() : columnsProvider.GetColumnNames().ToList(); }
		}

		/// <summary>
		/// The provider's column indices of the shown columns, in display order.
		/// </summary>
		private List<int> VisibleIndices
		{
			get
			{
				var names = AllNames;
				return order.Where(n => !hidden.Contains(n)).Select(n => names.IndexOf(n)).Where(i => i >= 0).ToList();
			}
		}

		/// <summary>
		/// Takes over the widths and order the user gave the headers.
		/// </summary>
		private void ReadHeaders()
		{
			if (rebuilding)
				return;
			var shown = listView.Columns.Cast<ColumnHeader>().OrderBy(h => h.DisplayIndex).ToList();
			foreach (var header in shown)
				widths[header.Name] = header.Width;
			// The shown columns take the slots of the shown columns in the order, in their
			// display order; hidden columns keep their slots.
			var queue = new Queue<string>(shown.Select(h => h.Name));
			for (int i = 0; i < order.Count && queue.Count > 0; i++)
				if (!hidden.Contains(order[i]))
					order[i] = queue.Dequeue();
		}

		private void Rebuild()
		{
			if (rebuilding)
				return;
			rebuilding = true;
			try
			{
				var names = AllNames;
				var titles = columnsProvider == null ? new List<string>() : columnsProvider.GetColumnTitles().ToList();
				var constraints = columnsProvider == null ? new List<ColumnWidthConstraint>() : columnsProvider.GetColumnWidthConstraints().ToList();
				// Keep the stored order for known names and append the new ones.
				order = order.Where(names.Contains).Concat(names.Where(n => !order.Contains(n))).ToList();

				listView.BeginUpdate();
				listView.Columns.Clear();
				foreach (int index in VisibleIndices)
				{
					string name = names[index];
					var constraint = index < constraints.Count ? constraints[index] : null;
					int width;
					if (!widths.TryGetValue(name, out width))
						width = constraint != null ? constraint.GetWidth(listView.Font) : 100;
					var header = new ColumnHeader { Name = name, Text = index < titles.Count ? titles[index] : name, Width = width };
					listView.Columns.Add(header);
				}
				FillPreferredColumns();
				listView.EndUpdate();
				listView.Invalidate();

				columnVisibilityActions.Clear();
				foreach (string name in order)
				{
					string columnName = name;
					int index = names.IndexOf(name);
					var action = new DelegateAction(null, index < titles.Count ? titles[index] : name, (Condition)null,
						() => SetColumnVisible(columnName, hidden.Contains(columnName)));
					action.IsCheckable = true;
					action.Checked = !hidden.Contains(name);
					columnVisibilityActions.AddAction(action);
				}
			}
			finally
			{
				rebuilding = false;
			}
		}

		private void listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
		{
			if (!rebuilding && e.ColumnIndex < listView.Columns.Count)
			{
				var header = listView.Columns[e.ColumnIndex];
				widths[header.Name] = header.Width;
			}
		}

		/// <summary>
		/// Gives the shown Preferred columns, and the shown resizable columns whose width is a
		/// minimum, the width the other shown columns leave, shared among them, and at least the
		/// width of their constraint.
		/// </summary>
		private void FillPreferredColumns()
		{
			var names = AllNames;
			var constraints = columnsProvider == null ? new List<ColumnWidthConstraint>() : columnsProvider.GetColumnWidthConstraints().ToList();
			var headers = listView.Columns.Cast<ColumnHeader>().ToList();
			var preferred = headers.Where(h =>
			{
				int index = names.IndexOf(h.Name);
				if (index >= constraints.Count)
					return false;
				var constraint = constraints[index];
				return constraint.Mutability == ColumnWidthMutability.Preferred
					|| constraint.IsMinimum && constraint.Mutability != ColumnWidthMutability.Fixed;
			}).ToList();
			if (preferred.Count == 0)
				return;
			int left = listView.ClientSize.Width - headers.Except(preferred).Sum(h => h.Width);
			foreach (var header in preferred)
				header.Width = Math.Max(constraints[names.IndexOf(header.Name)].GetWidth(listView.Font), left / preferred.Count);
		}

		private void listView_ClientSizeChanged(object sender, EventArgs e)
		{
			FillPreferredColumns();
		}

		private void listView_ColumnReordered(object sender, ColumnReorderedEventArgs e)
		{
			// The new display order is read when it is next asked for.
		}

		public void Dispose()
		{
			ColumnsProvider = null;
			listView.ColumnWidthChanged -= listView_ColumnWidthChanged;
			listView.ColumnReordered -= listView_ColumnReordered;
			listView.ClientSizeChanged -= listView_ClientSizeChanged;
		}

		/// <summary>
		/// The provider's columns limited to the shown ones, in the order of the headers.
		/// </summary>
		private sealed class MappedProvider : IColumnsProvider
		{
			private readonly VirtualListViewColumnManager owner;

			public MappedProvider(VirtualListViewColumnManager owner)
			{
				this.owner = owner;
			}

			private IEnumerable<T> Map<T>(IEnumerable<T> all)
			{
				var list = all.ToList();
				return owner.VisibleIndices.Where(i => i < list.Count).Select(i => list[i]).ToList();
			}

			public IEnumerable<string> GetColumnTitles()
			{
				return owner.columnsProvider == null ? Enumerable.Empty<string>() : Map(owner.columnsProvider.GetColumnTitles());
			}

			public IEnumerable<string> GetColumnNames()
			{
				return owner.columnsProvider == null ? Enumerable.Empty<string>() : Map(owner.columnsProvider.GetColumnNames());
			}

			public IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints()
			{
				return owner.columnsProvider == null ? Enumerable.Empty<ColumnWidthConstraint>() : Map(owner.columnsProvider.GetColumnWidthConstraints());
			}

			public IEnumerable<string> GetColumns(object item)
			{
				return owner.columnsProvider == null ? Enumerable.Empty<string>() : Map(owner.columnsProvider.GetColumns(item));
			}

			public void GetStyle(object item, IItemStyle style)
			{
				if (owner.columnsProvider != null)
					owner.columnsProvider.GetStyle(item, style);
			}
		}
	}
}
