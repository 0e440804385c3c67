/*
 * Graph node for a module resource, identified by a ResourceID. Every flag is a constant: the node
 * is a root, has a non-entity path to the scene, is non-streamable and has a global user. Every
 * collection property returns a freshly built empty set or list. The two update methods only
 * signal a debug failure, because a module's users are treated as fixed, and no code in this class
 * raises a state change.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class ModuleNode : RuntimeResourceGraphNode, IRuntimeResourceNode, IRuntimeResourceGraphNode {
		private readonly RENNOTIX.Tools.G2Utility.ResourceID id;

		public override RuntimeResourceGraphNodeID NodeID {
			get {
				// Wraps the ResourceID, so the node id's EntityID side stays null.
				return new RuntimeResourceGraphNodeID(this.id);
			}
		}

		public RENNOTIX.Tools.G2Utility.ResourceID ID {
			get {
				return this.id;
			}
		}

		public override bool IsRoot {
			get {
				return true;
			}
		}

		public bool IsPotentialRootReferenceGeneratingUser {
			get {
				return true;
			}
		}

		public override CounterSet<EntityID> UserEntities{
			get {
				// A new empty set on every call, so items added by a caller are dropped and never
				// seen again.
				return new CounterSet<RENNOTIX.Tools.G2Utility.EntityID>();
			}
		}

		public override bool HasEntityTypePathToScene {
			get {
				return false;
			}
		}

		public override bool HasNonEntityTypePathToScene {
			get {
				return true;
			}
		}

		public override bool HasNonStreamablePath {
			get {
				return true;
			}
		}

		public override bool HasOnDemandStreamablePath {
			get {
				return false;
			}
		}

		public override bool HasNonOnDemandStreamablePath {
			get {
				return true;
			}
		}

		public override bool HasNonStreamableUser {
			get {
				return true;
			}
		}

		public override bool HasGlobalUser {
			get {
				return true;
			}
		}

		public override bool IsRootReferenceGeneratingUser {
			get {
				return true;
			}
		}

		public override bool IsMediaStreamable {
			get {
				return false;
			}
		}

		public override bool IsAmbiguouslyMediaStreamable {
			get {
				return false;
			}
		}

		public override bool IsStateStreamable {
			get {
				return false;
			}
		}

		public override bool HasPotentialInitValuePath {
			get {
				return false;
			}
		}

		public override bool IsInitValue {
			get {
				return false;
			}
		}

		/// <summary>
		/// Like TemplateRoots below, this always yields a fresh empty set, which matches
		/// IsStateStreamable being false.
		/// </summary>
		public override CounterSet<EntityID> StreamingStates {
			get {
				return new CounterSet<RENNOTIX.Tools.G2Utility.EntityID>();
			}
		}

		public override CounterSet<EntityID> TemplateRoots {
			get {
				return new CounterSet<RENNOTIX.Tools.G2Utility.EntityID>();
			}
		}

		public ModuleNode(RENNOTIX.Tools.G2Utility.ResourceID id, RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState globalResourceGraphState) : base(globalResourceGraphState) {
			this.id = id;
		}

		public override string ToString() {
			return this.id.ToString();
		}

		/// <summary>
		/// Reports failure through the debug helper and returns false without touching any state.
		/// </summary>
		public bool UpdateUsers(DiffList<ResourceReference> updates)
		{
			RENNOTIX.Tools.Base.G2Debug.Fail("UpdateUsers not supported: A module's users should never change.");
			return false;
		}

		public void UpdateFromUserChange(ResourceReference source, RuntimeResourceGraphNodeStateChange change)
		{
			RENNOTIX.Tools.Base.G2Debug.Fail("UpdateFromUserChange not supported: A module's users should never change.");
		}

		public IObservableList<ResourceReference> Users
		{
			get
			{
				// The list is not stored, so a caller observing one instance never sees changes
				// through it.
				return new ObservableList<ResourceReference>();
			}
		}
	}
}
