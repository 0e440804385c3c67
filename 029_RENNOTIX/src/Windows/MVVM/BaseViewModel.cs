/*
 * Base for view models that do not wrap a model object. It provides an owner link, an undo
 * context, change notification and access to a shared message service. The undo context is
 * resolved once, in the constructor. SetPropertyInternal and RaisePropertyChanged both raise
 * PropertyChanged through one private method. The messaging helpers only pass calls on to
 * Singleton<ViewModelService>.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.MVVM
{
    /// <summary>
    /// Base class for view models that do not wrap a model object. A view model without an undo
    /// context of its own uses its owner's.
    /// </summary>
    public class BaseViewModel : IViewModel, INotifyPropertyChanged
    {
        private IViewModel _owner;
        private UndoContext _undoContext;

        public BaseViewModel(IViewModel owner = null, UndoContext undoContext = null)
        {
            _owner = owner;
            // An explicit undo context wins. Otherwise the owner's context is copied at
            // construction, so a later change to the owner's context is not seen here.
            _undoContext = undoContext ?? (owner != null ? owner.UndoContext : null);
        }

        /// <summary>
        /// Implementors of this class that require cleanup may override this function.
        /// </summary>
        public virtual void Cleanup()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Browsable(false)]
        public IViewModel Owner
        {
            get { return _owner; }
        }

        [Browsable(false)]
        public UndoContext UndoContext
        {
            get { return _undoContext; }
        }

        /// <summary>
        /// Returns true and raises PropertyChanged only when default equality finds the value
        /// different. CallerMemberName fills in the calling property's name.
        /// </summary>
        protected bool SetPropertyInternal<TProp>(ref TProp field, TProp value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<TProp>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChangedInternal(propertyName);
                return true;
            }

            return false;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // The name is checked by reflection, and an unknown name throws ArgumentException.
            // SetPropertyInternal skips this check.
            if (GetType().GetProperty(propertyName) == null)
                throw new ArgumentException("Property " + propertyName + " is not defined on model!");

            RaisePropertyChangedInternal(propertyName);
        }

        protected void RegisterMessageHandler(string message, Action<string, object> action)
        {
            // Registration and sending go to the shared service instance rather than to the owner.
            Singleton<ViewModelService>.Instance.RegisterMessageHandler(message, action);
        }

        protected void UnregisterMessageHandler(string message, Action<string, object> action)
        {
            Singleton<ViewModelService>.Instance.UnregisterMessageHandler(message, action);
        }

        protected void SendMessage(string message, object data = null)
        {
            Singleton<ViewModelService>.Instance.SendMessage(message, data);
        }

        private void RaisePropertyChangedInternal(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
