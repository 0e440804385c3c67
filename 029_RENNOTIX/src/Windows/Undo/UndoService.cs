using System;
using System.ComponentModel.Composition;

namespace RENNOTIX.Windows.Undo
{
    /// <summary>
    /// Routes the application's undo/redo commands to the undo context of the primary document.
    /// </summary>
    [Export]
    public class UndoService
    {
        private UndoContext _current;

        public void SetCurrentUndoContext(UndoContext context)
        {
            _current = context;
        }

        /// <summary>
        /// Clears the current context only when it is the given one.
        /// </summary>
        public void ClearCurrentUndoContext(UndoContext context)
        {
            if (_current == context)
                _current = null;
        }

        public bool CanUndo()
        {
            return _current != null && _current.CanUndo;
        }

        public bool CanRedo()
        {
            return _current != null && _current.CanRedo;
        }

        public void Undo()
        {
            if (CanUndo())
                _current.Undo();
        }

        public void Redo()
        {
            if (CanRedo())
                _current.Redo();
        }
    }
}
