// Stands in for the Blend SDK's System.Windows.Interactivity TriggerAction: an action attached to
// one element, run with a parameter when its trigger fires.
using System;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : DependencyObject
    {
        private DependencyObject _associatedObject;

        protected DependencyObject AssociatedObjectInternal { get { return _associatedObject; } }

        public void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
        }

        public void Detach()
        {
            _associatedObject = null;
        }

        /// <summary>Runs the action while it is attached.</summary>
        public void CallInvoke(object parameter)
        {
            if (_associatedObject != null)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected T AssociatedObject { get { return AssociatedObjectInternal as T; } }
    }
}
