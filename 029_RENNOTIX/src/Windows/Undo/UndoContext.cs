/*
 * Implements undo and redo as reversible operations held on two stacks per UndoContext. Each
 * operation reverts or reapplies one model change: a reflection property write, adding or removing
 * detachable objects, or moving an object to a new parent. While transactions are open, operations
 * collect in the innermost one, and a finished non-empty transaction is added as a single
 * operation, so nested work undoes in one step. Undo moves the top operation to the redo stack and
 * Redo moves it back, and a new top-level operation empties the redo stack.
 */
using System;

namespace RENNOTIX.Windows.Undo
{
    public abstract class UndoOperationBase
    {
        public abstract string Name { get; }

        public abstract void Undo();
        public abstract void Redo();

        /// <summary>
        /// When set, UndoContext.Undo and Redo hand the operation to this action instead of moving
        /// it between the stacks themselves.
        /// </summary>
        internal UndoGlobalAction GlobalAction
        {
            get
            {
                return _globalAction;
            }
            set
            {
                _globalAction = value;
            }
        }

        /// <summary>
        /// Assigned once, when the operation reaches a context's undo stack; a second assignment
        /// throws. Operations stored inside a transaction get no context.
        /// </summary>
        internal UndoContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                if (_context != null)
                    throw new InvalidOperationException("Operation is already added to context!");

                _context = value;
            }
        }

        private UndoContext _context;
        private UndoGlobalAction _globalAction;
    }

    public class AddDetachableUndoOperation : UndoOperationBase
    {
        public AddDetachableUndoOperation(Animation.Model.IDetachable target, UndoRedoCallback callback = null)
        {
            if (target == null)
                throw new ArgumentException("Target cannot be null!");

            _target = target;
            _callback = callback;
        }

        public override string Name
        {
            get
            {
                return "Added " + _target;
            }
        }

        public Animation.Model.IDetachable Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Undo detaches the added object and requires that nothing depend on it, because Redo only
        /// reattaches the target itself.
        /// </summary>
        public override void Undo()
        {
            System.Collections.Generic.List<Animation.Model.IDetachable> deps = new System.Collections.Generic.List<Animation.Model.IDetachable>();
            _target.Detach(deps);
            if (deps.Count > 0)
                throw new InvalidOperationException("Object shouldn't have dependencies at this point!");

            if (_callback != null)
                _callback(this, UndoRedoAction.Undo);
        }

        public override void Redo()
        {
            if (!_target.Attach())
                throw new InvalidOperationException("Could not reattach object?");

            if (_callback != null)
                _callback(this, UndoRedoAction.Redo);
        }

        private Animation.Model.IDetachable _target;
        private UndoRedoCallback _callback;
    }

    public class ChangePropertyUndoOperation : UndoOperationBase
    {
        /// <summary>
        /// Values are stored as given, so a reference value such as a list must not be changed in
        /// place afterwards, or undo restores the changed object.
        /// </summary>
        public ChangePropertyUndoOperation(object target, string propertyName, object oldValue, object newValue, UndoRedoCallback callback = null)
        {
            _target = target;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
            _callback = callback;
        }

        public override string Name
        {
            get
            {
                return "Property '" + _propertyName + "' set to " + _newValue;
            }
        }

        /// <summary>
        /// Finds the public property by name on the target's runtime type and writes the old value
        /// through its setter. The name must match a public settable property.
        /// </summary>
        public override void Undo()
        {
            // Note: Property setters, if they require extra code to be generated, will need to get their
            // backing field here.
            _target.GetType().GetProperty(_propertyName).SetValue(_target, _oldValue);

            if (_callback != null)
                _callback(this, UndoRedoAction.Undo);
        }

        public override void Redo()
        {
            _target.GetType().GetProperty(_propertyName).SetValue(_target, _newValue);

            if (_callback != null)
                _callback(this, UndoRedoAction.Redo);
        }

        private object _target;
        private string _propertyName;
        private object _oldValue;
        private object _newValue;
        private UndoRedoCallback _callback;
    }

    public class RemoveDetachableUndoOperation : UndoOperationBase
    {
        public RemoveDetachableUndoOperation(Animation.Model.IDetachable target, System.Collections.Generic.List<Animation.Model.IDetachable> dependencies, UndoRedoCallback callback = null)
            : this(new Animation.Model.IDetachable[] { target }, dependencies, callback)
        {
        }

        /// <summary>
        /// Targets are copied into a new list, while the dependency list is kept as passed and
        /// replaced by the next Redo.
        /// </summary>
        public RemoveDetachableUndoOperation(System.Collections.Generic.IEnumerable<Animation.Model.IDetachable> targets, System.Collections.Generic.List<Animation.Model.IDetachable> dependencies, UndoRedoCallback callback = null)
        {
            _targets = new System.Collections.Generic.List<Animation.Model.IDetachable>(targets);
            _dependencies = dependencies;
            _callback = callback;
        }

        public override string Name
        {
            get
            {
                return "Removed " + string.Join(", ", _targets);
            }
        }

        public override void Undo()
        {
            // Targets come back first, then the objects that were detached along with them.
            foreach (var target in _targets)
            {
                if (!target.Attach())
                    throw new InvalidOperationException("Could not reattach object?");
            }
            foreach (var dep in _dependencies)
            {
                if (!dep.Attach())
                    throw new InvalidOperationException("Could not reattach dependency?");
            }

            if (_callback != null)
                _callback(this, UndoRedoAction.Undo);
        }

        /// <summary>
        /// Collects into a fresh list every object detached along with the targets; the next Undo
        /// reattaches these after the targets.
        /// </summary>
        public override void Redo()
        {
            _dependencies = new System.Collections.Generic.List<Animation.Model.IDetachable>();
            foreach (var target in _targets)
                target.Detach(_dependencies);

            if (_callback != null)
                _callback(this, UndoRedoAction.Redo);
        }

        private System.Collections.Generic.List<Animation.Model.IDetachable> _targets;
        private System.Collections.Generic.List<Animation.Model.IDetachable> _dependencies;
        private UndoRedoCallback _callback;
    }

    /// <summary>
    /// Moves a detachable object from one parent to another: it is detached, its parent property
    /// set, and attached again under the new parent.
    /// </summary>
    public class ChangeDetachableParentUndoOperation<T> : UndoOperationBase where T : class, Animation.Model.IDetachable
    {
        public ChangeDetachableParentUndoOperation(T oldParent, T newParent, T child, System.Reflection.PropertyInfo parentProperty, UndoRedoCallback callback = null)
        {
            _oldParent = oldParent;
            _newParent = newParent;
            _child = child;
            _parentProperty = parentProperty;
            _callback = callback;
        }

        public override string Name
        {
            get
            {
                return "Moved " + _child + " to " + _newParent;
            }
        }

        public override void Undo()
        {
            SetParent(_oldParent);

            if (_callback != null)
                _callback(this, UndoRedoAction.Undo);
        }

        public override void Redo()
        {
            SetParent(_newParent);

            if (_callback != null)
                _callback(this, UndoRedoAction.Redo);
        }

        /// <summary>
        /// Detaching first takes the child out of its current parent. Its parent property is then
        /// rewritten by reflection, and attaching places it under the new parent.
        /// </summary>
        private void SetParent(T parent)
        {
            _child.Detach(null);
            _parentProperty.SetValue(_child, parent);
            if (!_child.Attach())
                throw new InvalidOperationException("Could not reattach object?");
        }

        private T _oldParent;
        private T _newParent;
        private T _child;
        private System.Reflection.PropertyInfo _parentProperty;
        private UndoRedoCallback _callback;
    }

    /// <summary>
    /// The undo and redo stacks of one document. Operations added while a transaction is open go
    /// into the innermost transaction; a transaction joins the stack when it ends, unless empty.
    /// </summary>
    public class UndoContext : System.ComponentModel.INotifyPropertyChanged
    {
        private System.Collections.Generic.List<UndoOperationBase> _undo = new System.Collections.Generic.List<UndoOperationBase>();
        private System.Collections.Generic.List<UndoOperationBase> _redo = new System.Collections.Generic.List<UndoOperationBase>();
        private System.Collections.Generic.List<UndoTransaction> _transactions = new System.Collections.Generic.List<UndoTransaction>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public object Owner { get; set; }

        public UndoOperationBase UndoTop
        {
            get { return _undo.Count > 0 ? _undo[_undo.Count - 1] : null; }
        }

        public UndoOperationBase RedoTop
        {
            get { return _redo.Count > 0 ? _redo[_redo.Count - 1] : null; }
        }

        public bool CanUndo
        {
            get { return _undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redo.Count > 0; }
        }

        public UndoTransaction InnerTransaction
        {
            get { return _transactions.Count > 0 ? _transactions[_transactions.Count - 1] : null; }
        }

        /// <summary>
        /// Example: BeginTransaction(T1), BeginTransaction(T2) and then AddOperation(op) store op
        /// in T2. EndTransaction(T2) adds T2 to T1, and EndTransaction(T1) pushes T1 onto the undo
        /// stack, clears redo and raises the change.
        /// </summary>
        public void AddOperation(UndoOperationBase operation)
        {
            if (InnerTransaction != null)
            {
                InnerTransaction.Add(operation);
                return;
            }

            operation.Context = this;
            _undo.Add(operation);
            _redo.Clear();
            RaiseChanged();
        }

        public void BeginTransaction(UndoTransaction transaction)
        {
            _transactions.Add(transaction);
        }

        /// <summary>
        /// Transactions end in reverse order of beginning. An empty transaction is discarded, so it
        /// leaves no undo step.
        /// </summary>
        public void EndTransaction(UndoTransaction transaction)
        {
            if (InnerTransaction != transaction)
                throw new InvalidOperationException("Transaction is not the innermost one!");

            _transactions.RemoveAt(_transactions.Count - 1);
            if (transaction.Count > 0)
                AddOperation(transaction);
        }

        /// <summary>
        /// Begins a transaction only while the caller's variable is still null, so code can start
        /// one at the first change it records. CheckEndTransaction ends it only if one was started.
        /// </summary>
        public void CheckBeginTransaction(ref UndoTransaction transaction, string name)
        {
            if (transaction == null)
            {
                transaction = new UndoTransaction(name);
                BeginTransaction(transaction);
            }
        }

        public void CheckEndTransaction(UndoTransaction transaction)
        {
            if (transaction != null)
                EndTransaction(transaction);
        }

        /// <summary>
        /// Throws when the stack is empty, so callers check CanUndo first.
        /// </summary>
        public void Undo()
        {
            if (!CanUndo)
                throw new InvalidOperationException("Nothing to undo!");

            if (UndoTop.GlobalAction != null)
                UndoTop.GlobalAction.Undo();
            else
                UndoInternal();
        }

        public void Redo()
        {
            if (!CanRedo)
                throw new InvalidOperationException("Nothing to redo!");

            if (RedoTop.GlobalAction != null)
                RedoTop.GlobalAction.Redo();
            else
                RedoInternal();
        }

        /// <summary>
        /// Open transactions are left untouched.
        /// </summary>
        public void Clear()
        {
            _undo.Clear();
            _redo.Clear();
            RaiseChanged();
        }

        /// <summary>
        /// Pops the top operation, reverts it and pushes it onto the redo stack. RedoInternal does
        /// the reverse.
        /// </summary>
        internal void UndoInternal()
        {
            var op = UndoTop;
            _undo.RemoveAt(_undo.Count - 1);
            op.Undo();
            _redo.Add(op);
            RaiseChanged();
        }

        internal void RedoInternal()
        {
            var op = RedoTop;
            _redo.RemoveAt(_redo.Count - 1);
            op.Redo();
            _undo.Add(op);
            RaiseChanged();
        }

        /// <summary>
        /// Every stack change announces only UndoTop.
        /// </summary>
        private void RaiseChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UndoTop"));
            }
        }
    }
}
