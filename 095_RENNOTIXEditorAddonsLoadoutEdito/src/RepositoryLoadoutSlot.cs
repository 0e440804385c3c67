using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.Addons.LoadoutEditor {
    /// <summary>
    /// A slot filled with one of the repository records in Items; its Name (the Key unless a
    /// subclass names it otherwise) is the key its remembered choice is stored under.
    /// </summary>
    public class RepositoryLoadoutSlot : ILoadoutSlot, INotifyPropertyChanged {
        public RepositoryLoadoutSlot() {
            Items = new ObservableCollection<Record>();
        }

        public string DisplayName { get; set; }
        public string Key { get; set; }

        public virtual string Name {
            get {
                return Key;
            }
        }

        public ICollection<Record> Items { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        Record selectedItem;
        public Record SelectedItem {
            get {
                return selectedItem;
            }
            set {
                selectedItem = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
