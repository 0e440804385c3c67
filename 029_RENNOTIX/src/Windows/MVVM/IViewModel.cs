using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.MVVM
{
    /// <summary>
    /// A view model that belongs to an undo context; owned view models share their owner's context.
    /// </summary>
    public interface IViewModel
    {
        UndoContext UndoContext { get; }
    }
}
