/*
 * Keeps named selection contexts, one of them active, and republishes their changes. The
 * constructor registers the Main context, forwards its changes to MainSelectionChanged and makes
 * it active. Every later switch moves the ActiveSelectionChanged forwarding handler to the new
 * context and reports the union of both contexts' selected types. The Main, Active and by-name
 * method families each resolve a context by name and delegate to it. Removals sweep every context
 * and return a SelectionRestoreData that can later undo or redo them through the singleton
 * Instance.
 */
namespace RENNOTIX.Tools.Selection
{
    using Base;
    using G2Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class SelectionManager : Singleton<SelectionManager>
    {
        public const string MAIN_CONTEXT_NAME = "Main";
        /// <summary>
        /// Alias that GetSelectionContext resolves to whichever context is currently active.
        /// </summary>
        public const string ACTIVE_CONTEXT_NAME = "Active";

        private readonly Dictionary<string, SelectionContext> selectionContexts = new Dictionary<string, SelectionContext>();
        /// <summary>
        /// Set only by SetActiveSelectionContext; null until the constructor's first switch.
        /// </summary>
        private string activeSelectionContext;
        /// <summary>
        /// View passed with the last switch; every switch replaces it, possibly with null.
        /// </summary>
        private IHasViewSelection activeView;

        private SelectionManager()
        {
            // Main must be registered before the switch below, because SetActiveSelectionContext
            // looks the name up and would throw otherwise.
            SelectionContext main = AddSelectionContext(MAIN_CONTEXT_NAME);

            // forward events from the main selection context
            main.SelectionChanged += RaiseMainSelectionChanged;

            // With activeSelectionContext still null, this first switch detaches nothing and
            // reports only Main's types, of which there are none yet.
            SetActiveSelectionContext(MAIN_CONTEXT_NAME);
        }

        /// <summary>
        /// A source that implements neither interface, or a null source, yields the Main context
        /// and no view.
        /// </summary>
        public void SetActiveSelectionContextFromInterfaces(object source)
        {
            var hasNonDefaultSelectionContext = source as IHasNonDefaultSelectionContext;
            string selectionContextName = MAIN_CONTEXT_NAME;
            if (hasNonDefaultSelectionContext != null)
            {
                selectionContextName = hasNonDefaultSelectionContext.SelectionContextName;
            }
            var hasViewSelection = source as IHasViewSelection;
            SetActiveSelectionContext(selectionContextName, hasViewSelection);
        }

        public void SetActiveSelectionContext(string name)
        {
            SetActiveSelectionContext(name, null);
        }

        public void SetActiveSelectionContext(string name, IHasViewSelection view)
        {
            G2Debug.Assert(name != null);

            // Stays null on the first switch, when there is no previous context whose types must
            // be reported.
            IEnumerable<Type> previousContextTypes = null;
            SelectionContext newContext = selectionContexts[name];

            // disconnect our event handler
            if (activeSelectionContext != null)
            {
                // Detaching before re-attaching means that switching to the context that is
                // already active does not subscribe the forwarder twice.
                selectionContexts[activeSelectionContext].SelectionChanged -= RaiseActiveSelectionChanged;
                previousContextTypes = selectionContexts[activeSelectionContext].SelectionTypes;
            }

            // switch to the specified selection context
            activeSelectionContext = name;
            // A name that was never added has already thrown KeyNotFoundException above, before
            // activeSelectionContext was changed or the old handler detached.
            newContext.SelectionChanged += RaiseActiveSelectionChanged;

            activeView = view;
            // raise the changed event for the previous and new selection contexts
            IEnumerable<Type> newContextTypes = selectionContexts[activeSelectionContext].SelectionTypes;
            // Keys collections are live views, so the result is copied into a list here. Union
            // drops repeats: previous types {A,B} and new types {B,C} give {A,B,C}, so listeners
            // re-read every type whose active selection may differ.
            IEnumerable<Type> changedTypes = ((previousContextTypes != null)
                ? previousContextTypes.Union(newContextTypes)
                : newContextTypes).ToList();
            // Listeners hear of the switch first, then of the affected types.
            RaiseActiveSelectionContextChanged();
            RaiseActiveSelectionChanged(changedTypes);
        }

        public void SetActiveSelectionContextToDefault()
        {
            SetActiveSelectionContext(MAIN_CONTEXT_NAME);
        }

        public SelectionContext GetSelectionContext(string name)
        {
            // The alias takes precedence: a context registered under the name Active cannot be
            // fetched through this method.
            if (name == ACTIVE_CONTEXT_NAME)
            {
                return selectionContexts[activeSelectionContext];
            }

            return selectionContexts[name];
        }

        public SelectionContext GetActiveSelectionContext()
        {
            return selectionContexts[activeSelectionContext];
        }

        public SelectionContext GetMainSelectionContext()
        {
            return selectionContexts[MAIN_CONTEXT_NAME];
        }

        public IReadOnlyCollection<T> GetSelection<T>(string name)
        {
            return GetSelectionContext(name).GetSelection<T>();
        }

        public IReadOnlyCollection<T> GetActiveSelection<T>()
        {
            return GetSelectionContext(activeSelectionContext).GetSelection<T>();
        }

        public IReadOnlyCollection<T> GetMainSelection<T>()
        {
            return GetSelection<T>(MAIN_CONTEXT_NAME);
        }


        public void SetSelection<T>(string selectionContextName, IEnumerable<T> newSelection)
        {
            G2Debug.AssertHasValue(selectionContextName);
            GetSelectionContext(selectionContextName).SetSelection(newSelection);
        }

        public void SetMainSelection<T>(IEnumerable<T> newSelection)
        {
            GetSelectionContext(MAIN_CONTEXT_NAME).SetSelection(newSelection);
        }

        public void SetActiveSelection<T>(IEnumerable<T> newSelection)
        {
            GetSelectionContext(activeSelectionContext).SetSelection(newSelection);
        }

        public void ClearSelection<T>(string selectionContextName)
        {
            G2Debug.AssertHasValue(selectionContextName);
            GetSelectionContext(selectionContextName).ClearSelection<T>();
        }

        public void ClearMainSelection<T>()
        {
            GetSelectionContext(MAIN_CONTEXT_NAME).ClearSelection<T>();
        }

        public void ClearActiveSelection<T>()
        {
            GetSelectionContext(activeSelectionContext).ClearSelection<T>();
        }

        public void AddToSelection<T>(string name, IEnumerable<T> itemsToBeAdded)
        {
            G2Debug.AssertNotNull(itemsToBeAdded);
            GetSelectionContext(name).AddToSelection(itemsToBeAdded);
        }

        public void AddToMainSelection<T>(IEnumerable<T> itemsToBeAdded)
        {
            G2Debug.AssertNotNull(itemsToBeAdded);
            GetSelectionContext(MAIN_CONTEXT_NAME).AddToSelection(itemsToBeAdded);
        }

        public void AddToActiveSelection<T>(IEnumerable<T> itemsToBeAdded)
        {
            G2Debug.AssertNotNull(itemsToBeAdded);
            GetSelectionContext(activeSelectionContext).AddToSelection(itemsToBeAdded);
        }

        public SelectionRestoreData<T> RemoveRange<T>(IEnumerable<T> objects)
        {
            // The set makes each Contains check constant-time and collapses duplicate objects.
            var objectSet = new HashSet<T>(objects);
            return RemoveWhere<T>(objectSet.Contains);
        }

        public SelectionRestoreData<T> RemoveWhere<T>(Func<T, bool> predicate)
        {
            // Every context is swept. Each one that holds a T selection raises its own
            // SelectionChanged, even if nothing matched, and a context without one maps to an
            // empty list, so the result has one entry per context present at this moment.
            return new SelectionRestoreData<T>(selectionContexts.ToDictionary(item => item.Key, item => item.Value.RemoveWhere(predicate)));
        }

        public IEnumerable<T> GetActiveViewSelection<T>()
        {
            // With no view set, an empty array is returned rather than null.
            return activeView != null ? activeView.GetSelection<T>() : new T[0];
        }

        public SelectionContext AddSelectionContext(string name)
        {
            // Indexer assignment replaces a context already stored under this name instead of
            // throwing.
            return selectionContexts[name] = new SelectionContext();
        }

        public void RemoveSelectionContextByName(string name)
        {
            // An unknown name is ignored.
            selectionContexts.Remove(name);
        }

        public event ActiveSelectionContextChangedHandler ActiveSelectionContextChanged;
        public event ActiveSelectionChangedHandler ActiveSelectionChanged;
        public event SelectionChangedHandler MainSelectionChanged;

        private void RaiseActiveSelectionContextChanged()
        {
            // Copying the delegate to a local before the null check stops a handler removed in
            // between from causing a call through null.
            var handlers = ActiveSelectionContextChanged;
            if (handlers != null) handlers();
        }

        private void RaiseActiveSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            var handlers = ActiveSelectionChanged;
            if (handlers != null) handlers(changedSelectionTypes);
        }

        private void RaiseMainSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            var handlers = MainSelectionChanged;
            if (handlers != null) handlers(changedSelectionTypes);
        }

        /// <summary>
        /// Holds, per context name, the objects that a RemoveWhere took out of that context's
        /// selection.
        /// </summary>
        public sealed class SelectionRestoreData<T>
        {
            private readonly Dictionary<string, List<T>> removedObjectsByContext;

            /// <summary>
            /// Takes the recorded objects out of each context's current T selection again and keeps
            /// whatever else is selected.
            /// </summary>
            public void Deselect()
            {
                foreach (var pair in removedObjectsByContext)
                {
                    // Contexts are looked up by name at call time, not at recording time, so a
                    // context removed since then throws KeyNotFoundException.
                    SelectionContext context = Instance.GetSelectionContext(pair.Key);
                    // Passing through a set drops the selection's original order and keeps each
                    // object once.
                    var selectedObjects = new HashSet<T>(context.GetSelection<T>());
                    selectedObjects.RemoveRange(pair.Value);
                    // Each context raises its own SelectionChanged once.
                    context.SetSelection(selectedObjects);
                }
            }

            /// <summary>
            /// Puts the recorded objects back into each context's T selection and merges them with
            /// whatever was selected in the meantime.
            /// </summary>
            public void Select()
            {
                foreach (var pair in removedObjectsByContext)
                {
                    SelectionContext context = Instance.GetSelectionContext(pair.Key);
                    var selectedObjects = new HashSet<T>(context.GetSelection<T>());
                    selectedObjects.AddRange(pair.Value);
                    context.SetSelection(selectedObjects);
                }
            }

            internal SelectionRestoreData(Dictionary<string, List<T>> removedObjectsByContext)
            {
                this.removedObjectsByContext = removedObjectsByContext;
            }
        }
    }
}
