using System;

namespace RENNOTIX.Windows.Undo
{
    public abstract class UndoOperationBase
    {
        public abstract string Name { get; }

        public abstract void Undo();
        public abstract void Redo();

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

        internal UndoContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                // An operation may belong to only one context; assigning a second one throws.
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

        public override void Undo()
        {
            System.Collections.Generic.List<Animation.Model.IDetachable> deps = new System.Collections.Generic.List<Animation.Model.IDetachable>();
            // Undoing an addition must leave no dependents behind; if Detach reports any, the
            // model is in an unexpected state and the undo fails.
            _target.Detach(deps);
            if (deps.Count > 0)
                throw new InvalidOperationException("Object shouldn't have dependencies at this point!");

            if (_callback != null)
                _callback(this, UndoRedoAction.Undo);
        }

        public override void Redo()
        {
            // Redo relies on Attach reporting success; a false result throws instead of leaving
            // the entry half restored.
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
                // The display name shows the new value through its ToString, so for a list it
                // shows the type name.
                return "Property '" + _propertyName + "' set to " + _newValue;
            }
        }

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
}
