/*
 * Keeps this observable collection of view models in step with a source collection of models, for
 * WPF binding. Models passing the model filter are mapped to view models held in a private list,
 * and only those also passing the view-model filter are placed in the collection itself. Source
 * change events and filter assignments lead to refreshes that run inline or, when enabled and the
 * item count reaches a threshold, on the thread pool, with results applied through the scheduler
 * captured at construction; deferred work is chained on one pending task so results land in
 * request order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public sealed partial class SynchronizedObservableCollection<TModelcollection, TModel, TViewModel> : ObservableCollection<TViewModel>
        where TModelcollection : class, ICollection<TModel>, INotifyCollectionChanged
        where TModel           : class
        where TViewModel       : class, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the two predicates instead of keeping the given instance, so later changes to
        /// that instance have no effect here; each assignment triggers a refresh through the
        /// handlers the private constructor attached.
        /// </summary>
        public SynchronizedObservableCollection(ViewModelMapper<TModel, TViewModel> viewModelMapper, FilterSetup<TModel, TViewModel> filters)
            : this(viewModelMapper)
        {
            G2Debug.AssertNotNull(filters);

            this.filters.ModelFilter     = filters.ModelFilter;
            this.filters.ViewModelFilter = filters.ViewModelFilter;
        }

        public SynchronizedObservableCollection(ViewModelMapper<TModel, TViewModel> viewModelMapper)
            : this()
        {
            G2Debug.AssertNotNull(viewModelMapper);
            this.viewModelMapper         = viewModelMapper;
        }

        /// <summary>
        /// Must be called on the GUI thread: the scheduler captured here is where deferred results
        /// are applied, and FromCurrentSynchronizationContext throws when the thread has no
        /// synchronization context. Asynchronous processing starts disabled.
        /// </summary>
        private SynchronizedObservableCollection()
        {
            this.guiThreadSynchronizationContext = TaskScheduler.FromCurrentSynchronizationContext();
            this.filters.OnModelFilterSet     += new Action(this.RefreshModelFilter);
            this.filters.OnViewModelFilterSet += new Action(this.RefreshViewModelFilter);
            this.IsAsynchronousProcessingEnabled = false;
            this.NumItemsRequiredForAsynchronousProcessing = DEFAULT_NUM_ELEMENTS_REQUIRED_FOR_ASYNCHRONOUS_PROCESSING;
        }

        public int NumItemsRequiredForAsynchronousProcessing { get; set; }

        public bool IsAsynchronousProcessingEnabled { get; set; }

        public int SourceCount   { get { return (models == null ? 0 : models.Count); } }

        public int FilteredCount { get { return this.Count; } }

        public TModelcollection Source
        {
            get { return models; }
            set
            {
                // Detaching the old collection first stops it from driving this one; the refresh
                // then rebuilds from the new source, or from nothing when it is null, before its
                // change events are subscribed.
                if (models != null)
                {
                    models.CollectionChanged -= ModelsChanged;
                }

                models = value;
                RefreshModelFilter();

                if (models != null)
                {
                    models.CollectionChanged += ModelsChanged;
                }
            }
        }

        public FilterSetup<TModel, TViewModel> Filters
        {
            get { return filters; }
        }

        public void RefreshModelFilter()
        {
            this.RefreshFilters(RefreshHint.MODEL_FILTER_CHANGED, RefreshMode.NOT_SPECIFIED);
        }

        public void RefreshViewModelFilter()
        {
            this.RefreshFilters(RefreshHint.VIEWMODEL_FILTER_CHANGED, RefreshMode.NOT_SPECIFIED);
        }

        public void RefreshFilters()
        {
            // Runs only the model-filter path, which issues a Reset for the whole source rather
            // than re-filtering the existing view models.
            this.RefreshModelFilter();
        }

        public void RefreshFilters(RefreshHint hint,
                                   RefreshMode mode )
        {
            // Any other hint only re-filters the view models already created; the mode argument is
            // not used on that path, where the choice depends on the view-model count.
            if(hint == RefreshHint.MODEL_FILTER_CHANGED)
            {
                this.ModelsChangedInternal( new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset),
                                            this.ProcessingModeAccordingTo(mode));
            }
            else
            {
                this.ViewModelsChanged();
            }
        }

        private enum ProcessingMode
        {
            BLOCKING,
            ASYNCHRONOUS,
        }

        private void ModelsChanged(object sender, NotifyCollectionChangedEventArgs change)
        {
            // The mode follows the size of the whole source, not of the change, so a one-item
            // change to a large source can still be deferred.
            this.ModelsChangedInternal(change, this.ProcessingModeAccordingTo(this.SourceCount));
        }

        private void ViewModelsChanged()
        {
            ProcessAsyncAndContinue(
                mode    : this.ProcessingModeAccordingTo(this.viewModels.Count),
                process : () => { return SynchronizedObservableCollection<TModelcollection, TModel, TViewModel>.FilterViewModels(this.viewModels, this.filters.ViewModelFilter); },
                continuation:
                    result =>
                    {
                        // This clear-and-refill runs on the GUI scheduler whenever it is deferred,
                        // and on the caller's thread when run inline.
                        this.Clear();
                        CollectionUtil.AddRange(this, result);
                    });
        }

        private ProcessingMode ProcessingModeAccordingTo(int numItemsToProcess)
        {
            // With processing enabled and the default threshold of 300, 299 items run blocking and
            // 300 or more run asynchronously.
            if(this.IsAsynchronousProcessingEnabled == false || numItemsToProcess < this.NumItemsRequiredForAsynchronousProcessing )
            {
                return ProcessingMode.BLOCKING;
            }

            return ProcessingMode.ASYNCHRONOUS;
        }

        private ProcessingMode ProcessingModeAccordingTo(RefreshMode refreshMode)
        {
            switch(refreshMode)
            {
                case RefreshMode.FORCE_ASYNCHRONOUS:
                    return ProcessingMode.ASYNCHRONOUS;
                case RefreshMode.FORCE_SYNCHRONOUS:
                    return ProcessingMode.BLOCKING;
                case RefreshMode.NOT_SPECIFIED:
                    return this.ProcessingModeAccordingTo(this.SourceCount);
                default:
                    return ProcessingMode.BLOCKING;
            }
        }

        private void ProcessAsyncAndContinue<T>( ProcessingMode mode,
                                                 Func<T>        process,
                                                 Action<T>      continuation)
        {
            G2Debug.AssertNotNull(process);
            G2Debug.AssertNotNull(continuation);

            if (mode == ProcessingMode.ASYNCHRONOUS)
            {
                Task<T> refreshTask;
                // With nothing pending the work starts at once; otherwise it starts only after the
                // previous result has been applied, and sees the state that result left.
                if (this.pendingRefreshTask == null || this.pendingRefreshTask.IsCompleted)
                {
                    refreshTask = Task.Run(process);
                }
                else
                {
                    refreshTask = this.pendingRefreshTask.ContinueWith((_) => { return process(); });
                }

                // The pending task is the GUI-side step, so the next request waits for this result
                // to be applied. Result rethrows a failure of process wrapped in
                // AggregateException; work chained after it still runs, as no continuation options
                // are given.
                this.pendingRefreshTask = refreshTask.ContinueWith(
                    (taskResult) =>
                    {
                        continuation(taskResult.Result);
                    },
                    this.guiThreadSynchronizationContext);
            }
            else
            {
                // A blocking call is queued on the GUI scheduler behind any pending asynchronous
                // work so it cannot be overwritten by an older result applied later.
                if (this.pendingRefreshTask != null && this.pendingRefreshTask.IsCompleted == false)
                {
                    this.pendingRefreshTask = this.pendingRefreshTask.ContinueWith(
                        (_) => { continuation(process()); },
                        this.guiThreadSynchronizationContext);
                    return;
                }

                continuation(process());
            }
        }

        private class ChangeResult
        {
            public List<TViewModel> ViewModelsToAdd;
            public List<TViewModel> ViewModelsToRemove;
        }

        /// <summary>
        /// A model rejected by the model filter gets no view model; one accepted but rejected by
        /// the view-model filter is still kept in viewModels, so a later view-model filter change
        /// can show it without mapping again.
        /// </summary>
        private List<TViewModel> ProcessAdd(IEnumerable<TModel> addedModels)
        {
            IEnumerable<TViewModel> filteredViewModels = this.FilterAddedModels(addedModels);
            var filteredForSelection  = new List<TViewModel>();
            foreach (var viewModel in filteredViewModels)
            {
                this.viewModels.Add(viewModel);

                if (this.filters.ViewModelFilter(viewModel))
                {
                    filteredForSelection.Add(viewModel);
                }
            }
            return filteredForSelection;
        }

        private List<TViewModel> ProcessRemove(IEnumerable<TModel> removedModels)
        {
            var removedViewmodels = this.FindViewModelsToRemove(removedModels);
            CollectionUtil.RemoveRange(this.viewModels, removedViewmodels);
            return removedViewmodels;
        }

        private ChangeResult ProcessReplace(IEnumerable<TModel> addedModels, IEnumerable<TModel> removedModels)
        {
            // Removal comes first so the search for old view models cannot also catch the ones
            // just created when a model appears on both sides.
            List<TViewModel> viewModelsToRemove = this.ProcessRemove(removedModels);
            List<TViewModel> viewModelsToAdd    = this.ProcessAdd(addedModels);
            return new ChangeResult {ViewModelsToAdd = viewModelsToAdd, ViewModelsToRemove = viewModelsToRemove};
        }

        private List<TViewModel> ProcessReset()
        {
            this.viewModels.Clear();
            // A null source resets to an empty state through the shared empty list.
            return this.ProcessAdd(this.models ?? NO_MODELS);
        }

        private static readonly ICollection<TModel> NO_MODELS = new List<TModel>();

        private const int DEFAULT_NUM_ELEMENTS_REQUIRED_FOR_ASYNCHRONOUS_PROCESSING = 300;

        private IEnumerable<TViewModel> FilterAddedModels(IEnumerable<TModel> addedModels)
        {
            G2Debug.AssertNotNull(addedModels);
            // The query is lazy, so the mapper is called as ProcessAdd iterates it; rejected
            // models yield null here, and any null from the mapper is dropped as well.
            return addedModels.Select((model) => { return this.CreateFilteredViewModel(model); })
                .Where((vm) => { return vm != null; });
        }

        private List<TViewModel> FindViewModelsToRemove(IEnumerable<TModel> removedModels)
        {
            G2Debug.AssertNotNull(removedModels);
            var result=new List<TViewModel>();
            foreach(var model in removedModels)
            {
                // Every view model the mapper matches to a removed model is collected, so one
                // model can remove several, at the cost of one scan of viewModels per model.
                result.AddRange(this.viewModels.Where((viewModel) => { return this.viewModelMapper.IsViewModelFor(viewModel, model); }));
            }
            return result;
        }

        private TViewModel CreateFilteredViewModel(TModel model)
        {
            return this.filters.ModelFilter(model) ? this.viewModelMapper.GetViewModel(model) : null;
        }

        private static List<TViewModel> FilterViewModels(IEnumerable<TViewModel> viewModels, Func<TViewModel, bool> filter)
        {
            // ToList does the filtering inside process, so the continuation receives a finished
            // list rather than a query to run on the GUI thread.
            return viewModels.Where(filter).ToList();
        }

        /// <summary>
        /// Tail of the chain of deferred work, also checked by blocking calls; null until the first
        /// deferred request.
        /// </summary>
        private Task pendingRefreshTask;

        private TModelcollection                  models;

        private readonly TaskScheduler                                guiThreadSynchronizationContext;
        private readonly ViewModelMapper<TModel, TViewModel>          viewModelMapper;
        private readonly FilterSetup<TModel, TViewModel>              filters   = new FilterSetup<TModel, TViewModel>();
        /// <summary>
        /// Every view model for a model passing the model filter; the collection itself holds the
        /// subset passing the view-model filter.
        /// </summary>
        private readonly List<TViewModel>                             viewModels= new List<TViewModel>();

        private void ApplyChangeResult(ChangeResult result)
        {
            CollectionUtil.RemoveRange(this, result.ViewModelsToRemove);
            CollectionUtil.AddRange(this, result.ViewModelsToAdd);
        }

        private void ApplyResetResult(List<TViewModel> result)
        {
            this.Clear();
            CollectionUtil.AddRange(this, result);
        }
    }
}
