/*
 * A repository loadout slot bound to a stashpoint entity, whose Name is read live from that entity
 * on each access.
 */
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.Addons.LoadoutEditor {
    public class StashpointLoadoutSlot : RepositoryLoadoutSlot {
        public StashpointLoadoutSlot(Entity entity) {
            StashpointEntity = entity;
        }
        
        public Entity StashpointEntity { get; set; }

        public override string Name {
            get {
                return StashpointEntity.Name;
            }
        }
    }
}
