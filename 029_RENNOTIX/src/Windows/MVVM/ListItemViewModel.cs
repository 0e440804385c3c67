using System.ComponentModel;

using RENNOTIX.Animation.Model;

namespace RENNOTIX.Windows.MVVM
{
    /// <summary>
    /// A list item view model that wraps a model item and can raise events when the model item is
    /// changed.
    /// </summary>
    /// <typeparam name="T"> The model type of this item. </typeparam>
    public class ListItemViewModel<T> : ModelWrapperViewModel<T>
        where T : class, IDetachable
    {
        private bool _selected;

        /// <summary>
        /// Creates a new instance of the <see cref="ListItemViewModel{T}"/> class.
        /// </summary>
        /// <param name="owner"> The owner of this view model. </param>
        /// <param name="model"> The model object to wrap. </param>
        public ListItemViewModel(ListViewModel<T> owner, T model)
            : base(owner, model)
        {
        }

        /// <summary>
        /// Gets the owner of this view model as a <see cref="ListViewModel{T}"/> object.
        /// </summary>
        [Browsable(false)]
        public new ListViewModel<T> Owner
        {
            // The constructor only accepts a ListViewModel<T>, so this is null only when a null
            // owner was passed.
            get { return base.Owner as ListViewModel<T>; }
        }

        /// <summary>
        /// Gets and sets if this item is currently selected.
        /// </summary>
        public bool IsSelected
        {
            get { return _selected; }
            // Selection is view state. It raises a change notification only on a real change and
            // records no undo operation.
            set { SetPropertyInternal(ref _selected, value); }
        }
    }
}
