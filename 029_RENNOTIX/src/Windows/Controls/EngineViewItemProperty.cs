/*
 * Holds one named value of an engine view item as a pair: an initial value and a runtime value,
 * with change notifications through INotifyPropertyChanged. Setting the initial value also
 * overwrites the runtime value, so the two stay equal until the runtime value is assigned on its
 * own.
 */
using System.ComponentModel;
using System.Windows;

namespace RENNOTIX.Windows.Controls
{
    public class EngineViewItemProperty : INotifyPropertyChanged
    {
        #region Properties

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private Members
        EngineViewItem _owner;
        string _name;
        bool _isRuntimeObserved;
        object _initValue;
        object _runtimeValue;
        #endregion

        #region Public Members
        public EngineViewItemProperty(EngineViewItem owner, string name, object initValue, bool isRuntimeObserved = false)
        {
            _owner = owner;
            _name = name;
            _isRuntimeObserved = isRuntimeObserved;
            _initValue = initValue;
            // The runtime value starts out equal to the initial value.
            _runtimeValue = initValue;
        }

        public EngineViewItem Owner
        {
            get { return _owner; }
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsRuntimeObserved
        {
            get { return _isRuntimeObserved; }
        }

        public object InitValue
        {
            get { return _initValue; }
            set
            {
                _initValue = value;
                // Assigning through the RuntimeValue setter means listeners get a RuntimeValue
                // notification first, then the InitValue one.
                RuntimeValue = _initValue;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("InitValue"));
                }
            }
        }

        public object RuntimeValue
        {
            get { return _runtimeValue; }
            set
            {
                // There is no equality check, so assigning the current value again still raises a
                // notification.
                _runtimeValue = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RuntimeValue"));
                }
            }
        }
        #endregion
        #endregion
    }
}
