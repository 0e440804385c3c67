/*
 * Holds two predicates, one over models and one over view models, each defaulting to a static
 * accept-all function; assigning either one raises its own event so a subscriber can re-run
 * filtering.
 */
using System;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public class FilterSetup<TModel, TViewModel>
        where TModel : class
        where TViewModel : class
    {
        public event Action OnModelFilterSet;

        public event Action OnViewModelFilterSet;

        public Func<TModel, bool> ModelFilter
        {
            get { return this.modelFilter; }
            set
            {
                // Null becomes the accept-all function, so the getter never returns null and
                // callers can invoke it without checks; the event fires on every assignment, even
                // of the same filter.
                this.modelFilter = value ?? FilterSetup<TModel, TViewModel>.MODEL_ALL_PASS;
                if (this.OnModelFilterSet != null)
                {
                    this.OnModelFilterSet();
                }
            }
        }

        /// <summary>
        /// Delegates wrapping the same static method compare equal, so this is false initially,
        /// after ClearModelFilter and after assigning null, but true for any other predicate, even
        /// one that also accepts everything.
        /// </summary>
        public bool HasModelFilter => this.modelFilter != new Func<TModel, bool>(MODEL_ALL_PASS);

        public void ClearModelFilter() {ModelFilter = MODEL_ALL_PASS;}

        public Func<TViewModel, bool> ViewModelFilter
        {
            get { return this.viewModelFilter; }
            set
            {
                this.viewModelFilter = value ?? FilterSetup<TModel, TViewModel>.VIEWMODEL_ALL_PASS;
                FilterSetup<TModel, TViewModel>.Raise(this.OnViewModelFilterSet);
            }
        }

        public bool HasViewModelFilter => this.viewModelFilter != new Func<TViewModel, bool>(VIEWMODEL_ALL_PASS);

        public void ClearViewModelFitler() {ViewModelFilter = VIEWMODEL_ALL_PASS;}

        public static bool MODEL_ALL_PASS(TModel a)         {return true;}
        public static bool VIEWMODEL_ALL_PASS(TViewModel a) {return true;}

        private static void Raise(Action action)
        {
            if(action != null)
            {
                action();
            }
        }

        private Func<TModel, bool>            modelFilter     = FilterSetup<TModel, TViewModel>.MODEL_ALL_PASS;
        private Func<TViewModel, bool>        viewModelFilter = FilterSetup<TModel, TViewModel>.VIEWMODEL_ALL_PASS;
    }
}
