using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public sealed partial class SynchronizedObservableCollection<TModelcollection, TModel, TViewModel>
    {
        /// <summary>
        /// Brings the view models in step with one change of the model collection: added models
        /// get view models, removed ones lose theirs, a reset rebuilds everything from Source. A
        /// move changes nothing, since the view models do not follow the model order.
        /// </summary>
        private void ModelsChangedInternal(NotifyCollectionChangedEventArgs change, ProcessingMode mode)
        {
            switch (change.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    var added = change.NewItems.Cast<TModel>().ToList();
                    ProcessAsyncAndContinue(mode, () => this.ProcessAdd(added), result => CollectionUtil.AddRange(this, result));
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    var removed = change.OldItems.Cast<TModel>().ToList();
                    ProcessAsyncAndContinue(mode, () => this.ProcessRemove(removed), result => CollectionUtil.RemoveRange(this, result));
                    break;
                }
                case NotifyCollectionChangedAction.Replace:
                {
                    var added = change.NewItems.Cast<TModel>().ToList();
                    var removed = change.OldItems.Cast<TModel>().ToList();
                    ProcessAsyncAndContinue(mode, () => this.ProcessReplace(added, removed), this.ApplyChangeResult);
                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                    ProcessAsyncAndContinue(mode, this.ProcessReset, this.ApplyResetResult);
                    break;
            }
        }
    }
}
