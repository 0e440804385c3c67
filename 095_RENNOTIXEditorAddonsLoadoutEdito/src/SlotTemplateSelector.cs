/*
 * Picks the WPF data template for a loadout slot by its runtime type, choosing among three
 * templates assigned through its properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Editor.Addons.LoadoutEditor {
    public class SlotTemplateSelector : DataTemplateSelector {
        public DataTemplate StashpointSlotTemplate { get; set; }
        public DataTemplate InventorySlotTemplate { get; set; }
        public DataTemplate EntranceSlotTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            // Stashpoint slots derive from RepositoryLoadoutSlot, so this check must come first,
            // or they would get the inventory template.
            var stashpointSot = item as StashpointLoadoutSlot;
            if (stashpointSot != null) {
                return StashpointSlotTemplate;
            }

            var repositoryItemSlot = item as RepositoryLoadoutSlot;
            if (repositoryItemSlot != null) {
                return InventorySlotTemplate;
            }

            // Any other item, null included, gets the entrance template.
            return EntranceSlotTemplate;
        }
    }
}
