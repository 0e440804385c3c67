/*
 * Wraps a predicate over a resource chooser as an action-system condition. It recalculates on each
 * chooser SelectionChanged and on explicit Recalc calls. Dispose detaches the selection handler.
 */
using System;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    public delegate bool AssetBrowserConditionDelegate(INotifyingResourceChooser chooser);

    public class AssetBrowserSelectionCondition : Condition, IDisposable
    {
        readonly AssetBrowserConditionDelegate condition;
        readonly INotifyingResourceChooser chooser;

        public AssetBrowserSelectionCondition(INotifyingResourceChooser chooser,
            AssetBrowserConditionDelegate condition)
        {
            this.chooser = chooser;
            this.condition = condition;

            // The chooser is dereferenced here, so a null chooser throws during construction.
            this.chooser.SelectionChanged += ChooserSelectionChanged;
        }

        public void Dispose()
        {
            chooser.SelectionChanged -= ChooserSelectionChanged;
        }

        /// <summary>
        /// Evaluates the predicate against the current chooser and stores the result via SetState.
        /// </summary>
        public void Recalc()
        {
            base.SetState(condition(chooser));
        }

        void ChooserSelectionChanged(object sender, EventArgs e)
        {
            Recalc();
        }
    }
}
