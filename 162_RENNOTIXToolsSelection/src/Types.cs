/*
 * Declares the callback shapes of the selection events and two interfaces that a selection source
 * may implement: one to name a context other than Main, and one to expose a view's own selection.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Selection
{
    public delegate void SelectionChangedHandler(IEnumerable<Type> changedSelectionTypes);

    public delegate void ActiveSelectionChangedHandler(IEnumerable<Type> changedSelectionTypes);

    public delegate void ActiveSelectionContextChangedHandler();

    public delegate void GoToSelectionRequestedHandler();

    public interface IHasViewSelection
    {
        /// <summary>
        /// Gets the current selection for the specified object type
        /// </summary>
        IEnumerable<T> GetSelection<T>();
    }

    public interface IHasNonDefaultSelectionContext
    {
        string SelectionContextName { get; }
    }
}
