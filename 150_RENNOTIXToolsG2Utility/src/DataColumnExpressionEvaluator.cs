/*
 * Keeps computed columns of a DataTable up to date: each column name can be bound to a
 * DataColumnExpression, and its result is written into every row. An added or changed row is
 * recomputed across all expressions. A column change, or the end of table initialization,
 * recomputes the dirty columns and every column that depends on them, in all rows. argumentMap
 * links each argument column to the expression columns that read it. GetEvaluationOrder uses it to
 * widen a set of names, then orders them so that arguments come first. The constructor subscribes
 * to table events, so the evaluator must be disposed to unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace RENNOTIX.Tools.G2Utility
{
    public sealed class DataColumnExpressionEvaluator : DisposableUtil.StrictDisposable
    {
        #region Fields

        /// <summary>
        /// Names whose values must be recomputed at the next Validate, which clears the set.
        /// </summary>
        private readonly Set<string> dirtyColumns = new Set<string>();
        private readonly Dictionary<string, DataColumnExpression> expressions = new Dictionary<string, DataColumnExpression>();
        /// <summary>
        /// Key is an argument column, values are the expression columns that read it;
        /// UpdateArgumentMap rebuilds it from scratch.
        /// </summary>
        private readonly MultiMap<string, string> argumentMap = new MultiMap<string, string>();
        /// <summary>
        /// Set while UpdateRow writes into a row, so that the RowChanged events raised by those
        /// writes are ignored.
        /// </summary>
        private readonly ScopeFlag changingRows = new ScopeFlag();
        /// <summary>
        /// Set while table_Initialized calls EndInit itself, so the Initialized event this raises
        /// again is ignored.
        /// </summary>
        private readonly ScopeFlag initializing = new ScopeFlag();

        /// <summary>
        /// Order for every expression column, used on row changes; null means it must be rebuilt on
        /// next use.
        /// </summary>
        private List<EvaluationHelper> completeEvaluationOrder;
        private readonly DataTable table;

        #endregion

        #region Constructors

        public DataColumnExpressionEvaluator(DataTable table)
        {
            this.table = table;

            table.Columns.CollectionChanged += table_Columns_CollectionChanged;
            table.RowChanged += table_RowChanged;
            table.Initialized += table_Initialized;
        }

        #endregion

        #region Properties

        public DataColumnExpression this[string columnName]
        {
            get
            {
                DataColumnExpression result;
                // Yields null when the column has no expression.
                expressions.TryGetValue(columnName, out result);
                return result;
            }
            set
            {
                // Compared by reference: assigning the same instance again does nothing, and
                // assigning null removes the expression.
                if (this[columnName] != value)
                {
                    if (value == null)
                        expressions.Remove(columnName);
                    else
                        expressions[columnName] = value;

                    UpdateArgumentMap();

                    // This only marks the column dirty. Existing rows are recomputed at the next
                    // column change or table initialization. Row changes pick up the new
                    // expression at once, because the cached order is dropped below.
                    Invalidate(columnName);
                    InvalidateColumnEvaluationOrder();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rows keep their computed values; only the bindings, pending marks and cache are dropped.
        /// </summary>
        public void Clear()
        {
            completeEvaluationOrder = null;
            expressions.Clear();
            dirtyColumns.Clear();

            UpdateArgumentMap();
        }

        public void Invalidate(string columnName)
        {
            dirtyColumns.Add(columnName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                table.Columns.CollectionChanged -= table_Columns_CollectionChanged;
                table.RowChanged -= table_RowChanged;
                table.Initialized -= table_Initialized;
            }
        }

        #endregion

        #region Internal Interaction

        private void table_Initialized(object sender, EventArgs e)
        {
            // EndInit below raises Initialized again; this flag breaks that loop.
            if (initializing)
                return;

            InvalidateColumnEvaluationOrder();
            Invalidate();

            // Evaluate once when the shema and rows are initialized.
            table.BeginInit();
            table.BeginLoadData();
            Validate();
            table.EndLoadData();
            using (initializing.Set())
                table.EndInit();
        }


        private void table_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            // Rows changed during initialization are skipped; table_Initialized computes all rows
            // afterwards.
            if (!table.IsInitialized)
                return;

            // Writes made by UpdateRow raise RowChanged for the same row; ignoring them prevents
            // endless recursion.
            if (changingRows)
                return;

            switch (e.Action)
            {
                case DataRowAction.Change:
                case DataRowAction.Add:
                    // Built lazily from all expression columns, then reused for each later row
                    // change.
                    if (completeEvaluationOrder == null)
                        completeEvaluationOrder = GetEvaluationOrder(expressions.Keys);

                    UpdateRow(e.Row, completeEvaluationOrder);
                    break;
            }
        }


        private void table_Columns_CollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            if (!table.IsInitialized)
                return;

            InvalidateColumnEvaluationOrder();

            // Add marks only the new column and Refresh marks all columns. Remove marks none, but
            // the dropped cache removes the column from later orders.
            switch (e.Action)
            {
                case CollectionChangeAction.Add:
                    Invalidate(((DataColumn) e.Element).ColumnName);
                    break;

                case CollectionChangeAction.Refresh:
                    Invalidate();
                    break;
            }

            Validate();
        }


        private void InvalidateColumnEvaluationOrder()
        {
            completeEvaluationOrder = null;
        }


        private void Invalidate()
        {
            foreach (DataColumn column in table.Columns)
                Invalidate(column.ColumnName);
        }


        /// <summary>
        /// Recomputes only the dirty columns and the columns that depend on them, then clears the
        /// dirty set.
        /// </summary>
        private void Validate()
        {
            List<EvaluationHelper> evaluationOrder = GetEvaluationOrder(dirtyColumns);

            foreach (DataRow row in table.Rows)
                UpdateRow(row, evaluationOrder);

            dirtyColumns.Clear();
        }


        private void UpdateArgumentMap()
        {
            argumentMap.Clear();

            foreach (KeyValuePair<string, DataColumnExpression> item in expressions)
            {
                // A column read by several expressions gets one entry per expression.
                foreach (string arg in item.Value.Args)
                    argumentMap.Add(arg, item.Key);
            }
        }


        private void UpdateRow(DataRow row, List<EvaluationHelper> evaluationOrder)
        {
            // The flag is reset by the using block even if an expression throws.
            using(changingRows.Set())
            {
                foreach (EvaluationHelper helper in evaluationOrder)
                    helper.Evaluate(row);
            }
        }


        /// <summary>
        /// Example: C = f(A, B) and D = g(C). Dirty {A} widens to {A, C, D}. A has no expression
        /// and is skipped, C is placed after its arguments, and D after C, giving [C, D].
        /// </summary>
        private List<EvaluationHelper> GetEvaluationOrder(IEnumerable<string> columnNames)
        {
            var changeColumns = new Set<string>(columnNames);

            // Follows the map through every level, so columns that depend on a column indirectly
            // are included as well.
            foreach (string columnName in columnNames)
                AddAffectedExpressionColumns(changeColumns, columnName);

            var columnEvaluationOrder = new List<string>();

            foreach (string columnName in changeColumns)
                AddExpressionToEvaluationOrder(columnEvaluationOrder, columnName);

            var evaluationOrder = new List<EvaluationHelper>(columnEvaluationOrder.Count);

            foreach (string columnName in columnEvaluationOrder)
                evaluationOrder.Add(new EvaluationHelper(table, columnName, expressions[columnName]));

            return evaluationOrder;
        }


        private void AddAffectedExpressionColumns(Set<string> changeColumns, string columnName)
        {
            foreach (string affectedColumn in argumentMap[columnName])
            {
                changeColumns.Add(affectedColumn);
                AddAffectedExpressionColumns(changeColumns, affectedColumn);
            }
        }


        private void AddExpressionToEvaluationOrder(List<string> evaluationOrder, string columnName)
        {
            // Already placed: covers columns that are reached again as an argument of several
            // expressions.
            if (evaluationOrder.Contains(columnName))
                return;

            // Names of removed columns end here; names of plain data columns end at the check
            // below.
            if (table.Columns.IndexOf(columnName) == -1)
                return; // Column was removed

            DataColumnExpression expression = this[columnName];
            if (expression == null)
                return; // No expression is assigned to the column.

            // Arguments are placed depth first, so each expression's inputs are computed before it
            // in the same pass over a row.
            foreach (string arg in expression.Args)
                AddExpressionToEvaluationOrder(evaluationOrder, arg);

            evaluationOrder.Add(columnName);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Resolves column names to ordinals once, so evaluating each row uses indices only.
        /// </summary>
        private sealed class EvaluationHelper
        {
            private readonly DataColumnExpression expression;
            private readonly int targetColumnIndex;
            private readonly int[] columnIndices;
            private readonly object[] argValues;


            public EvaluationHelper(DataTable table, string targetColumnName, DataColumnExpression expression)
            {
                this.expression = expression;

                // The target exists because AddExpressionToEvaluationOrder drops names that are
                // not in the table.
                targetColumnIndex = table.Columns[targetColumnName].Ordinal;

                IList<string> args = expression.Args;
                bool allArgsExist = true;

                columnIndices = new int[args.Count];
                for (int i = 0; i < args.Count; i++)
                {
                    int index = table.Columns.IndexOf(args[i]);
                    if (index == -1)
                    {
                        // A missing argument leaves argValues null, which marks the helper as
                        // failed.
                        allArgsExist = false;
                        break;
                    }

                    columnIndices[i] = index;
                }

                if (allArgsExist)
                    argValues = new object[args.Count];
            }


            public void Evaluate(DataRow row)
            {
                // With any argument column missing, the expression is never called.
                if (argValues == null)
                    row[targetColumnIndex] = DBNull.Value; // Display a null value for errors
                else
                {
                    // The same array is refilled for every row, so GetValue must not keep a
                    // reference to it.
                    for (int i = 0; i < argValues.Length; i++)
                        argValues[i] = row[columnIndices[i]];

                    row[targetColumnIndex] = expression.GetValue(argValues);
                }
            }
        }

        #endregion
    }
}
