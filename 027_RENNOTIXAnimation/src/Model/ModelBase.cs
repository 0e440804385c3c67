/*
 * Base for models that notify listeners of property changes. Derived setters call
 * SetPropertyInternal, which stores a differing value and raises PropertyChanged.
 * RaisePropertyChanged announces other changes after checking the name by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace RENNOTIX.Animation.Model
{
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetPropertyInternal<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The default comparer for T compares value types by value, so assigning an equal
            // value raises nothing.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChangedInternal(propertyName);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {            
            // GetProperty looks up public properties of the runtime type, so a misspelled or
            // non-public name throws here instead of reaching listeners.
            if (this.GetType().GetProperty(propertyName) == null)
                throw new ArgumentException("Property " + propertyName + " is not defined on model!");

            RaisePropertyChangedInternal(propertyName);
        }

        private void RaisePropertyChangedInternal(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
