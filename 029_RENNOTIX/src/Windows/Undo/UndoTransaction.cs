/*
 * Undoable operations built on UndoOperationBase: a named transaction that groups other operations
 * and replays them as a block, a transaction subclass that also keeps the view model the changes
 * went through, and an operation that writes a recorded old or new value back into one view-model
 * property by reflection. Operations join a transaction only through its internal Add. The enum
 * and delegate describe the direction in which an operation is applied.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Windows.MVVM;

namespace RENNOTIX.Windows.Undo
{
    public enum UndoRedoAction
    {
        Undo,
        Redo
    }

    public delegate void UndoRedoCallback(UndoOperationBase operation, UndoRedoAction action);

    /// <summary>
    /// Several operations undone and redone as one step: undo runs them last to first, redo first to last.
    /// </summary>
    public class UndoTransaction : UndoOperationBase
    {
        private string _name;
        /// <summary>
        /// Kept in the order of the Add calls; for A then B, Undo runs B then A so each step is
        /// reversed against the state the later ones left, and Redo runs A then B.
        /// </summary>
        private List<UndoOperationBase> _operations = new List<UndoOperationBase>();

        public UndoTransaction(string name)
        {
            _name = name;
        }

        public override string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// An empty transaction (Count 0) does nothing on Undo or Redo.
        /// </summary>
        public int Count
        {
            get { return _operations.Count; }
        }

        /// <summary>
        /// Internal, so only code in this assembly can append to a transaction.
        /// </summary>
        internal void Add(UndoOperationBase operation)
        {
            _operations.Add(operation);
        }

        public override void Undo()
        {
            for (int i = _operations.Count - 1; i >= 0; --i)
                _operations[i].Undo();
        }

        public override void Redo()
        {
            foreach (var op in _operations)
                op.Redo();
        }
    }

    /// <summary>
    /// A transaction of changes made through one view model.
    /// </summary>
    public class UndoViewModelChangeTransaction : UndoTransaction
    {
        private BaseViewModel _viewModel;

        public UndoViewModelChangeTransaction(BaseViewModel viewModel, string name)
            : base(name)
        {
            _viewModel = viewModel;
        }

        public BaseViewModel ViewModel
        {
            get { return _viewModel; }
        }
    }

    /// <summary>
    /// Sets a property of a view model back or forth; the property's setter records no new operation.
    /// </summary>
    public class UndoViewModelPropertyChanged : UndoOperationBase
    {
        private string _name;
        private BaseViewModel _viewModel;
        private string _propertyName;
        private object _oldValue;
        private object _newValue;

        public UndoViewModelPropertyChanged(string name, BaseViewModel viewModel, string propertyName, object oldValue, object newValue)
        {
            _name = name;
            _viewModel = viewModel;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public override string Name
        {
            get { return _name; }
        }

        public override void Undo()
        {
            // The property is found by name on the runtime type at each call, so it must be a
            // public settable property of the concrete view-model class, and the boxed value must
            // fit its type.
            _viewModel.GetType().GetProperty(_propertyName).SetValue(_viewModel, _oldValue);
        }

        public override void Redo()
        {
            // Same lookup as Undo, applying the recorded new value instead.
            _viewModel.GetType().GetProperty(_propertyName).SetValue(_viewModel, _newValue);
        }
    }
}
