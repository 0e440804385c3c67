/*
 * Panel view model that rebuilds a sorted tree model whenever its Fix property changes and exposes
 * an aggregate IsFixConfigured flag. The aggregate tracks the inner tree model's Configured
 * property. On each rebuild, the old model's property is removed before the swap and the new one
 * is added after it.
 */
using Aga.Controls.Tree;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Tools.G2Utility;
using JetBrains.Annotations;

namespace RENNOTIX.ToolsBase.View.EntityModelFixing
{
    public sealed class ResolveDuplicateEntityIDPanelViewModel : ObservablePropertyHost
    {
        public ResolveDuplicateEntityIDPanelViewModel()
        {
            isFixConfigured = new AggregateReadOnlyObservableProperty<bool>(
                EnumerableUtil.AllTrue, this, "IsFixConfigured");

            // Subscribed after isFixConfigured exists, because the handler's rebuild updates that
            // aggregate.
            fix = new ObservableProperty<DuplicateEntityIDFix>(null, this, "Fix");
            fix.ValueChanged += fix_ValueChanged;

            treeModel = new ObservableProperty<SortedTreeModel>(null, this, "TreeModel");
        }


        public ReadOnlyObservableProperty<bool> IsFixConfigured
        {
            get { return isFixConfigured; }
        }

        public ObservableProperty<DuplicateEntityIDFix> Fix
        {
            get { return fix; }
        }

        [UsedImplicitly]
        public SortedTreeModel TreeModel
        {
            get { return treeModel.Value; }
        }


        private DuplicateEntityIDTreeModel InnerTreeModel
        {
            // Unwraps the sorting wrapper. The cast holds because UpdateTreeModel only ever wraps
            // a DuplicateEntityIDTreeModel.
            get { return treeModel.Value == null ? null : (DuplicateEntityIDTreeModel) treeModel.Value.InnerModel; }
        }


        private void fix_ValueChanged(DuplicateEntityIDFix newValue, DuplicateEntityIDFix oldValue)
        {
            UpdateTreeModel();
        }


        private void UpdateTreeModel()
        {
            // InnerTreeModel still returns the old model at this point, so its property is removed
            // before the swap and a discarded model no longer feeds the aggregate.
            if (InnerTreeModel != null)
                isFixConfigured.RemoveProperties(InnerTreeModel.Configured);

            // A null fix clears the tree, and the step below then adds nothing to the aggregate.
            treeModel.Value = fix.Value == null
                ? null
                : new SortedTreeModel(new DuplicateEntityIDTreeModel(fix));

            if (InnerTreeModel != null)
                isFixConfigured.AddProperties(InnerTreeModel.Configured);
        }


        private readonly AggregateReadOnlyObservableProperty<bool> isFixConfigured;
        private readonly ObservableProperty<DuplicateEntityIDFix> fix;
        private readonly ObservableProperty<SortedTreeModel> treeModel;
    }
}
