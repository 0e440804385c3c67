/*
 * Contract for a loadout slot: an editable display name and key, a read-only name, and
 * property-change notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RENNOTIX.Editor.Addons.LoadoutEditor {
    public interface ILoadoutSlot
    {
        string DisplayName { get; set; }
        string Name { get; }
        string Key { get; set; }

        event PropertyChangedEventHandler PropertyChanged;
    }
}
