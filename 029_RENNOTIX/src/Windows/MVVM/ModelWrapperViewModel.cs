using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Runtime.CompilerServices;

using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.MVVM
{
    /// <summary>
    /// A view model that wraps a model object. 
    /// </summary>
    /// <typeparam name="T"> The model type. </typeparam>
    public class ModelWrapperViewModel<T> : DynamicObject, IViewModel, INotifyPropertyChanged
    {
        private IViewModel _owner;
        private T _model;

        /// <summary>
        /// Creates a new instance of the <see cref="ModelWrapperViewModel{T}"/> class.
        /// </summary>
        /// <param name="owner"> The owner of this view model. </param>
        /// <param name="model"> The model object to wrap. </param>
        public ModelWrapperViewModel(IViewModel owner, T model)
        {
            _owner = owner;
            _model = model;
            
            // Register for changes to this item or its children.
            INotifyPropertyChanged inpc = _model as INotifyPropertyChanged;
            if (inpc != null)
                inpc.PropertyChanged += OnModelPropertyChanged;
        }

        /// <summary>
        /// Unregisters from model change notifications; implementors of this class that require further cleanup may override this function.
        /// </summary>
        public virtual void Cleanup()
        {
            INotifyPropertyChanged inpc = _model as INotifyPropertyChanged;
            if (inpc != null)
                inpc.PropertyChanged -= OnModelPropertyChanged;
        }

        /// <summary>
        /// Event that is fired when a property changes on this item.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the owner of this entity, if any.
        /// </summary>
        [Browsable(false)]
        public IViewModel Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Gets the model object backing this view model.
        /// </summary>
        [Browsable(false)]
        public T Model
        {
            get { return _model; }
        }

        /// <summary>
        /// Gets the undo context for the current context.
        /// </summary>
        [Browsable(false)]
        public UndoContext UndoContext
        {
            get { return _owner.UndoContext; }
        }
        
        /// <summary>
        /// Attempts to get the member with the specified name.
        /// </summary>
        /// <param name="binder"> The binder that points to the property to get the value of. </param>
        /// <param name="result"> The result value. </param>
        /// <returns> Whether the value could be retrieved. </returns>
        /// <exception cref="InvalidOperationException"> The property name is not valid or cannot be read. </exception>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // The lookup uses the static type T, not the runtime type of the model, and reflects
            // on every access.
            PropertyInfo modelProp = typeof(T).GetProperty(binder.Name);
            if (modelProp != null && modelProp.CanRead)
            {
                result = modelProp.GetValue(_model);
                return true;
            }

            // Unknown or write-only names throw with the property name, rather than returning
            // false to the binder.
            throw new InvalidOperationException("ModelWrapperViewModel: Cannot bind property with name '"
                + binder.Name + "'");
        }

        /// <summary>
        /// Attempts to set the member with the specified name to whatever value has been passed in.
        /// </summary>
        /// <param name="binder"> The binder that points to the property to get the value of. </param>
        /// <param name="value"> The value to set it to. </param>
        /// <returns> Whether the value could be set. </returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            PropertyInfo modelProp = typeof(T).GetProperty(binder.Name);
            if (modelProp != null && modelProp.CanWrite)
            {
                object oldValue = modelProp.GetValue(_model);
                if (!object.Equals(oldValue, value))
                {
                    // The model is set before the undo operation is recorded, so a throwing setter
                    // records nothing. No undo/redo callback is passed for these operations.
                    modelProp.SetValue(_model, value);

                    UndoContext.AddOperation(new ChangePropertyUndoOperation(
                        _model, binder.Name, oldValue, value, null));
                }

                return true;
            }

            // Returning false makes the dynamic binder report the failure for unknown or read-only
            // properties.
            return false;
        }

        /// <summary>
        /// Sets the property specified in <paramref name="field"/> and send a change notification.
        /// </summary>
        /// <typeparam name="TProp"> The property type. </typeparam>
        /// <param name="field"> The field to set to the new value. </param>
        /// <param name="value"> The value to set the field to. </param>
        /// <param name="propertyName"> The name of the property to notify is changed. </param>
        /// <returns> True if the field actually changed. </returns>
        protected bool SetPropertyInternal<TProp>(ref TProp field, TProp value, [CallerMemberName] string propertyName = null)
        {
            // The default equality comparer compares value types by value, so for example setting
            // 5 over 5 raises nothing and returns false.
            if (!EqualityComparer<TProp>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChangedInternal(propertyName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises that the specified property has changed on this view model.
        /// </summary>
        /// <param name="propertyName"> The name of the property that has been changed on this view model. </param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // Make sure that the specified property does indeed exist.
            if (GetType().GetProperty(propertyName) == null)
                throw new ArgumentException("Property " + propertyName + " is not defined on model!");

            RaisePropertyChangedInternal(propertyName);
        }

        /// <summary>
        /// Registers a handler to listen for the specified message.
        /// </summary>
        /// <param name="message"> The message that the handler is listening for. </param>
        /// <param name="action"> The handler that should be called when the message is received. </param>
        /// <remarks> Message handlers should be unregistered in the destructor of classes that use message handlers. </remarks>
        protected void RegisterMessageHandler(string message, Action<string, object> action)
        {
            // Handlers are held by the shared ViewModelService instance until they are
            // unregistered.
            Singleton<ViewModelService>.Instance.RegisterMessageHandler(message, action);
        }
        
        /// <summary>
        /// Unregisters a handler from the specified message.
        /// </summary>
        /// <param name="message"> The message that the handler was listening for. </param>
        /// <param name="action"> The handler that should no longer be called when the message is received. </param>
        protected void UnregisterMessageHandler(string message, Action<string, object> action)
        {
            Singleton<ViewModelService>.Instance.UnregisterMessageHandler(message, action);
        }
        
        /// <summary>
        /// Sends a message to all view models.
        /// </summary>
        /// <param name="message"> The message to send. </param>
        /// <param name="data"> Extra data to send with message. </param>
        /// <remarks> Message handlers should be unregistered in the destructor of classes that use message handlers. </remarks>
        protected void SendMessage(string message, object data)
        {
            Singleton<ViewModelService>.Instance.SendMessage(message, data);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model's event arguments are forwarded unchanged, so listeners see the model's
            // property names as if this wrapper raised them. This matches the dynamic members
            // bound under those same names.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        private void RaisePropertyChangedInternal(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
