/*
 * Keeps a list of entity references, each an entity ID plus a name, that satisfy the contract
 * named at construction, and keeps it current for the assigned Scene. Setting Scene moves the
 * event subscriptions to the new scene and rebuilds the list. After that, the scene's hierarchy,
 * interface and rename events remove and re-add the affected entities. Changed is raised when such
 * an update reports a change, and after every rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.Editor.Model {
	/// <summary>
	/// Maintains a list of entities that conform to a specified contract.
	/// </summary>
	public sealed class ContractEntityFilter {

		public event GenericDelegates.VoidFunc Changed;

		/// <summary>
		/// One ID can hold several names: an empty name when the entity itself supports the
		/// contract, plus the name of each exposed entity whose upheld contract conforms to it.
		/// </summary>
		private readonly MultiMap<EntityID, string> entities = new MultiMap<EntityID, string>();
		private readonly string contractName;
		private Scene scene;

		public ContractEntityFilter(string contractName) {
			this.contractName = contractName;
		}

		public IEnumerable<EntityReference> Entities {
			get {
				foreach (KeyValuePair<EntityID, string> kvp in entities)
					yield return new EntityReference(kvp.Key, kvp.Value);
			}
		}

		public Scene Scene {
			get {
				return scene;
			}
			set {
				// Unsubscribing from the previous scene first keeps its events from editing this
				// list after the switch; Resync then runs even when the new value is null,
				// clearing the list and raising Changed.
				if (scene != null) {
					scene.HierarchyChanged -= scene_HierarchyChanged;
					scene.EntityInterfaceChanged -= scene_EntityInterfaceChanged;
					scene.EntityRenamed -= scene_EntityRenamed;
				}
				scene = value;
				if (scene != null) {
					scene.HierarchyChanged += scene_HierarchyChanged;
					scene.EntityInterfaceChanged += scene_EntityInterfaceChanged;
					scene.EntityRenamed += scene_EntityRenamed;
				}
				Resync();
			}
		}

		private void scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities) {
			switch (changeType) {
				case EntitySceneData.HierarchyChangeType.Add:
					scene_EntitiesAdded(entities);
					break;
				case EntitySceneData.HierarchyChangeType.Remove:
					scene_EntitiesRemoved(oldParent, entities);
					break;
				// A move is handled as a removal followed by an add of the same subtrees, so their
				// entries are re-evaluated, and Changed can fire once for each half.
				case EntitySceneData.HierarchyChangeType.Move:
					scene_EntitiesRemoved(oldParent, entities);
					scene_EntitiesAdded(entities);
					break;
			}
		}

		private void scene_EntitiesAdded(IEnumerable<Entity> entities) {
			bool hasChanged = false;
			foreach (Entity e in entities)
				hasChanged |= AddEntityR(e);
			if (hasChanged && (Changed != null))
				Changed();
		}

		private void scene_EntitiesRemoved(Entity parent, IEnumerable<Entity> entities) {
			bool hasChanged = false;
			foreach (Entity e in entities)
				hasChanged |= RemoveEntityR(e);
			if (hasChanged && (Changed != null))
				Changed();
		}

		private void scene_EntityInterfaceChanged(Entity entity) {
			// note: this is called when the entity type of an entity is changed, or when the exposed entity
			// type info other than the exposed entity *names* has changed
			bool hasChanged = RemoveEntity(entity);
			hasChanged |= AddEntity(entity);
			if (hasChanged && (Changed != null))
				Changed();
		}

		private void scene_EntityRenamed(Entity entity, string name, string oldName) {
			bool hasChanged = RemoveEntity(entity);
			hasChanged |= AddEntity(entity);
			if (hasChanged && (Changed != null))
				Changed();
		}

		/// <summary>
		/// Returns true if at least one entry was added for this entity, whether for the entity
		/// itself or for one of its exposed entities.
		/// </summary>
		private bool AddEntity(Entity entity) {
			bool hasEntityContract = false;
			// check if default entity reference contract
			if (Validator.EntitySupportsContract(entity, contractName)) {
				hasEntityContract = true;
				entities.Add(entity.ID, "");
			}
			// check entity type for contractName
			EntityType entityType = entity.EntityType;
			if (entityType != null) {
				foreach (ExposedEntityInfo info in entityType.ExposedEntityInfos) {
					// if UpheldContract == contractName or contractName is higher than UpheldContract
					if (EntityContracts.ContractConformsToContract(info.UpheldContract, contractName)) {
						hasEntityContract = true;
						entities.Add(entity.ID, info.Name);
					}
				}
			}
			return hasEntityContract;
		}

		/// <summary>
		/// Walks every descendant of the given entity, so each entity passed in by an event covers
		/// its whole subtree.
		/// </summary>
		private bool AddEntityR(Entity entity) {
			bool hasEntityContract = AddEntity(entity);
			foreach (Entity child in entity.Children)
				hasEntityContract |= AddEntityR(child);
			return hasEntityContract;
		}

		private bool RemoveEntity(Entity entity) {
			return entities.Remove(entity.ID);
		}

		private bool RemoveEntityR(Entity entity) {
			bool hasEntityContract = RemoveEntity(entity);
			foreach (Entity child in entity.Children)
				hasEntityContract |= RemoveEntityR(child);
			return hasEntityContract;
		}

		private void Resync() {
			entities.Clear();
			if (scene != null) {
				// add each entity
				foreach (Entity entity in scene.AllEntitiesRecursive)
					AddEntity(entity);
			}
			// Raised whether or not the contents differ, for example also when an empty list stays
			// empty.
			if (Changed != null)
				Changed();
		}
	}
}
