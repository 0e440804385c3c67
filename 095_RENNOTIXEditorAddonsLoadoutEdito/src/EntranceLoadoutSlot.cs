/*
 * Holds a loadout slot's entrance entities plus one chosen entrance, and assigning
 * SelectedEntrance raises PropertyChanged so bound views refresh.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Addons.LoadoutEditor
{
    public class EntranceLoadoutSlot : ILoadoutSlot, INotifyPropertyChanged
    {
        public EntranceLoadoutSlot()
        {
            // Starts empty rather than null, so entrances can be added at once, though the public
            // setter can still swap in another collection.
            Entrances = new ObservableCollection<Entity>();
        }

        public string DisplayName { get; set; }
        public string Key { get; set; }

        public ICollection<Entity> Entrances { get; set; }
        public string Name
        {
            // Fixed for every instance, unlike DisplayName and Key.
            get { return "Entrance"; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        Entity selectedEntrance;
        public Entity SelectedEntrance
        {
            get
            {
                return selectedEntrance;
            }
            set
            {
                selectedEntrance = value;
                // Fires on every assignment, even when the value is unchanged, and
                // CallerMemberName passes "SelectedEntrance".
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
