using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.Tools.WPF.Utils
{
    /// <summary>
    /// Base of view models: a property set through SetValue raises PropertyChanged when its value
    /// changes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false (and raises nothing) when the
        /// value is equal to the one held.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            return true;
        }
    }
}
