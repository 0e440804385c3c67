/*
 * Overrides the merged property-grid accessor so that setting one value across several objects
 * runs inside a single undo transaction, which lets all of those changes be undone as one step.
 */
using RENNOTIX.Windows.Undo;
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using System.Collections.Generic;

namespace RENNOTIX.Windows.ActiveproSoftware
{
    public class UndoMergedPropertyDataAccessor : MergedPropertyDataAccessor
    {
        private UndoContext _undoContext;

        public UndoMergedPropertyDataAccessor(IPropertyDataAccessor parent, IList<IPropertyDataAccessor> propertyDataAccessors, UndoContext undoContext)
            : base(parent, propertyDataAccessors)
        {
            _undoContext = undoContext;
        }

        protected override object ValueInternal
        {
            set
            {
                // For example, a value name "Speed" and a value 2 give the description "Changing
                // Speed on multiple to 2".
                UndoTransaction transaction = new UndoTransaction("Changing " + ValueNameInternal + " on multiple to " + value);
                _undoContext.BeginTransaction(transaction);
                try
                {
                    base.ValueInternal = value;
                }
                finally
                {
                    // Runs in finally so the transaction is closed even if setting the value
                    // throws.
                    _undoContext.EndTransaction(transaction);
                }
            }
        }
    }
}
