/*
 * Abstract resource node in a runtime resource graph that folds the state of its incoming user
 * references into counters and derived flags. Each ResourceReference carries a Source node and a
 * StreamingPolicy, and per-reference predicates decide which path counters that reference feeds.
 * UpdateUsers applies a diff of added and removed references, and UpdateFromUserChange applies a
 * change raised by one source. Both first snapshot the derived flags, then adjust counters and key
 * sets, then raise a RuntimeResourceGraphNodeStateChange holding old and new values when anything
 * moved. The state-change handler turns such changes into metric updates and raises
 * RuntimeResourceListItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using JetBrains.Annotations;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// Every derived flag is read from the private counters and counter sets, so a before/after
	/// comparison must capture the flags before any counter changes. The root flag is fixed at
	/// construction and forces the non-streamable path, non-on-demand path and non-streamable user
	/// flags on even when the node has no users.
	/// </summary>
	public abstract class RuntimeResourceNode : RuntimeResourceGraphNode, IRuntimeResourceNode, IRuntimeResourceListItem
	{
		#region Public constants

		public const bool DEFAULT_GLOBAL_VALUE = false;
		/// <summary>
		/// Group name shared by POTENTIAL_INIT_VALUE and INIT_VALUE, tying the two init-value
		/// metrics together.
		/// </summary>
		public const string INIT_VALUE_GROUP_NAME = "InitValue";

		#endregion

		#region Public metrics

		public static readonly MetricDescription FILESIZE = new MetricDescription("Filesize", "File size", typeof (StorageSize));

		public static readonly MetricDescription PACK_TIME = new MetricDescription("PackTime", "Load time", typeof (TimeSpan)
			);

		public static readonly MetricDescription TYPE = new MetricDescription("Type", "Type", typeof (string));

		public static readonly MetricDescription COUNT = new MetricDescription("Count", "Count", typeof (int),
			"Number of entities using the resource, either directly or through other resources.");

		public static readonly MetricDescription LOAD_STATE = new MetricDescription("State", "Load state", typeof (LoadState));

		public static readonly MetricDescription ERROR_MESSAGE = new MetricDescription("ErrorMessage", "Error message", typeof (string
			));

		public static readonly MetricDescription PARTITIONS = new MetricDescription("Partitions", "Partitions", typeof (IList
			<Partition>), true);

		/// <summary>
		/// Published from HasGlobalUser whenever that flag changes; DEFAULT_GLOBAL_VALUE seeds it
		/// in the initial metrics.
		/// </summary>
		public static readonly MetricDescription GLOBAL = new MetricDescription("Global", "Global", typeof (bool), "A global resource is always loaded, i.e. scene-independent."
			);

		/// <summary>
		/// Written in SetPoolMetrics with the list returned by GetStreamingPolicies for this node.
		/// </summary>
		public static readonly MetricDescription STREAMING_POLICY = new MetricDescription("StreamingPolicy", "Streaming policy"
			, typeof (IList<StreamingPolicy>));

		public static readonly MetricDescription POTENTIAL_INIT_VALUE = new MetricDescription("PotentialInitValue", "Potential init value"
			, typeof (bool), "Resource is required on scene initialization.", INIT_VALUE_GROUP_NAME);

		public static readonly MetricDescription INIT_VALUE = new MetricDescription("InitValue", "Init value", typeof (bool)
			, "Resource is required ONLY on scene initialization.", INIT_VALUE_GROUP_NAME);

		#endregion

		#region Private metrics

		/// <summary>
		/// Starting metric values before any change is processed: not global, not loaded,
		/// non-streamable, and both init-value flags off.
		/// </summary>
		private static readonly Dictionary<MetricDescription, object> initialMetrics = new Dictionary<
			MetricDescription, object>
		{
			{GLOBAL, DEFAULT_GLOBAL_VALUE},
			{LOAD_STATE, LoadState.NotLoaded},
			{STREAMING_POLICY, new StreamingPolicy[] {StreamingPolicy.NonStreamable}},
			{POTENTIAL_INIT_VALUE, false},
			{INIT_VALUE, false}
		};

		#endregion

		#region Events

		public event RuntimeResourceListItemChangedHandler RuntimeResourceListItemChanged;

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the static dictionary itself, so every node hands out the same object rather
		/// than a per-node copy.
		/// </summary>
		public Dictionary<MetricDescription, object> GetInitialMetrics()
		{
			return initialMetrics;
		}

		#endregion

		#region Implementation of IRuntimeResourceNode

		public override RuntimeResourceGraphNodeID NodeID
		{
			// Built fresh from resourceID on every read.
			get { return new RuntimeResourceGraphNodeID(resourceID); }
		}

		public override bool IsRoot
		{
			get { return root; }
		}

		public override CounterSet<EntityID> UserEntities
		{
			get { return userEntities; }
		}

		public override CounterSet<EntityID> StreamingStates
		{
			get { return streamingStates; }
		}

		public override CounterSet<EntityID> TemplateRoots
		{
			get { return templateRoots; }
		}

		/// <summary>
		/// Each Has... flag here is true while its counter is positive, that is, while at least one
		/// current user reference contributes that kind of path or user.
		/// </summary>
		public override bool HasEntityTypePathToScene
		{
			get { return entityTypePathToSceneCount > 0; }
		}

		public override bool HasNonEntityTypePathToScene
		{
			get { return nonEntityTypePathToSceneCount > 0; }
		}

		/// <summary>
		/// Root nodes report a non-streamable path here even when every counter is zero; the same
		/// holds for the next two root checks.
		/// </summary>
		public override bool HasNonStreamablePath
		{
			get { return nonStreamablePathCount > 0 || root; }
		}

		public override bool HasOnDemandStreamablePath
		{
			get { return onDemandStreamablePathCount > 0; }
		}

		public override bool HasNonOnDemandStreamablePath
		{
			get { return nonOnDemandStreamablePathCount > 0 || root; }
		}

		public override bool HasNonStreamableUser
		{
			get { return nonStreamableUserCount > 0 || root; }
		}

		public override bool HasGlobalUser
		{
			get { return globalUserCount > 0; }
		}

		/// <summary>
		/// True only when the platform-neutral extension, lower-cased, is entitytype or
		/// entityblueprint, so an extension written EntityBlueprint also qualifies.
		/// </summary>
		public bool IsPotentialRootReferenceGeneratingUser
		{
			get
			{
				var ext = resourceID.PlatformNeutralExtension.ToLowerInvariant();
				bool b = (ext == "entitytype" || ext == "entityblueprint");

				return b;
			}
		}

		public override bool IsRootReferenceGeneratingUser
		{
			get
			{
				// The cheap extension check runs first, so non-entity resources never reach the
				// counter logic.
				if (!IsPotentialRootReferenceGeneratingUser)
					// Short-circuit whenever possible.
					return false;

				// Which rule applies is fixed once by RootReferenceMethodHelper and is the same
				// for every node.
				if (RootReferenceMethodHelper.Instance.UseObsoleteMethod) {
					// Older rule: at least one incoming reference has the EntityType policy and
					// none has NonStreamable.
					return (userStreamingPolicies.GetCount(StreamingPolicy.EntityType) > 0) &&
					       (userStreamingPolicies.GetCount(StreamingPolicy.NonStreamable) == 0);
				}
					
				// Current rule: every path to the scene runs through entity-type references. One
				// entity-type path with zero other paths gives true, and adding any
				// non-entity-type path makes it false.
				return HasEntityTypePathToScene && !HasNonEntityTypePathToScene;
			}
		}

		public override bool IsMediaStreamable
		{
			// Media streamable when MediaStreamable is the only policy key among incoming
			// references. Two MediaStreamable users give true, while one MediaStreamable plus one
			// NonStreamable user make two keys, which IsAmbiguouslyMediaStreamable reports
			// instead.
			get { return userStreamingPolicies.GetCount(StreamingPolicy.MediaStreamable) > 0 && userStreamingPolicies.Keys.Count == 1; }
		}

		public override bool IsAmbiguouslyMediaStreamable
		{
			get { return userStreamingPolicies.GetCount(StreamingPolicy.MediaStreamable) > 0 && userStreamingPolicies.Keys.Count > 1; }
		}

		public override bool IsStateStreamable
		{
			get
			{
				// Requires no non-streamable path or user, no ambiguous init value and no
				// root-reference-generating role. The node must also belong to some but not all
				// streaming states: with StreamingStateCount 4, being in 2 states qualifies, while
				// 0 or 4 states do not.
				return !HasNonStreamablePath &&
				       !IsAmbiguouslyInitValue && !HasNonStreamableUser && !IsRootReferenceGeneratingUser &&
				       StreamingStates.Keys.Count > 0 && StreamingStates.Keys.Count < GlobalResourceGraphState.StreamingStateCount;
			}
		}

		public override bool HasPotentialInitValuePath
		{
			get { return potentialInitValuePathCount > 0; }
		}

		public override bool IsInitValue
		{
			// True only when at least one potential-init-value path exists and every user's source
			// is itself an init value; a single non-init-value user clears it.
			get { return (potentialInitValuePathCount > 0) && (nonInitValueUserCount == 0); }
		}

		public ResourceID ID
		{
			get { return resourceID; }
		}

		public IObservableList<ResourceReference> Users
		{
			get { return users; }
		}

		/// <summary>
		/// Propagates a change raised by the source of reference. The reference must already be
		/// among Users, because its contribution is adjusted here rather than added.
		/// </summary>
		public void UpdateFromUserChange(ResourceReference reference, RuntimeResourceGraphNodeStateChange incoming)
		{
			UpdateFromUserChangeInternal(reference, incoming);
		}


		/// <summary>
		/// Returns true when no users remain after the diff, telling the caller this node has lost
		/// its last user.
		/// </summary>
		public bool UpdateUsers(DiffList<ResourceReference> updates)
		{
			UpdateUserSet(updates);
			return users.Count == 0;
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs only when Dispose was skipped; it signals through G2Debug.Fail and then cleans up
		/// without touching managed members.
		/// </summary>
		~RuntimeResourceNode()
		{
			G2Debug.Fail("Dispose not called.");
			Dispose(false);
		}

		/// <summary>
		/// Only the disposing path releases the users list, because other managed objects must not
		/// be touched from a finalizer. DisposeAndNull takes the field by ref.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Redundant test, but makes all obvious to code compliance.  
				G2Debug.Assert(users != null);
				DisposableUtil.DisposeAndNull(ref users);
			}
		}

		#endregion

		#region IConvertible members

		/// <summary>
		/// Apart from GetTypeCode and ToString, every conversion method below throws
		/// InvalidCastException, so the node converts only to its string form.
		/// </summary>
		public TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public bool ToBoolean(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public byte ToByte(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public char ToChar(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public DateTime ToDateTime(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public decimal ToDecimal(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public double ToDouble(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public short ToInt16(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public int ToInt32(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public long ToInt64(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public sbyte ToSByte(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public float ToSingle(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		/// <summary>
		/// Ignores provider and returns the resource ID text through the parameterless ToString.
		/// </summary>
		public string ToString(IFormatProvider provider)
		{ return ToString(); }

		public object ToType(Type conversionType, IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public UInt16 ToUInt16(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public UInt32 ToUInt32(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		public UInt64 ToUInt64(IFormatProvider provider)
		{ throw new InvalidCastException(); }

		#endregion

		#region Other public methods

		public override string ToString()
		{
			return resourceID.ToString();
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Aggregated over all users: each key is counted once per user whose source holds it, so a
		/// key stays present until its last contributing user goes.
		/// </summary>
		private readonly CounterSet<EntityID> userEntities = new CounterSet<EntityID>();
		private readonly CounterSet<EntityID> streamingStates = new CounterSet<EntityID>();
		private readonly CounterSet<EntityID> templateRoots = new CounterSet<EntityID>();

		/// <summary>
		/// Counts incoming references per StreamingPolicy, one entry per reference. It feeds the
		/// media-streamable flags and the older root-reference rule.
		/// </summary>
		private readonly CounterSet<StreamingPolicy> userStreamingPolicies = new CounterSet<StreamingPolicy>();

		/// <summary>
		/// Number of current users whose reference satisfies the matching Is...Path predicate, or
		/// whose source has the matching flag. These counts are only adjusted incrementally by
		/// UpdateUserSet and UpdateFromUserChangeInternal, never recomputed from scratch.
		/// </summary>
		private int entityTypePathToSceneCount;
		private int nonEntityTypePathToSceneCount;

		private int nonStreamablePathCount;
		private int nonStreamableUserCount;

		private int potentialInitValuePathCount;
		private int nonInitValueUserCount;

		private int onDemandStreamablePathCount;
		private int nonOnDemandStreamablePathCount;

		private int globalUserCount;

		private readonly ResourceID resourceID;
		/// <summary>
		/// Per-pool metric values filled by ExtractPoolMetrics and replayed by SetPoolMetrics.
		/// </summary>
		private readonly Dictionary<MetricDescription, object> poolMetrics = new Dictionary<MetricDescription, object>();

		private readonly bool root;
		/// <summary>
		/// Not readonly, because Dispose releases and clears it.
		/// </summary>
		private ObservableList<ResourceReference> users = new ObservableList<ResourceReference>();

		#endregion

		#region Constructor

		protected RuntimeResourceNode(ResourceID resourceID, bool root, GlobalResourceGraphState globalResourceGraphState)
			: base(globalResourceGraphState)
		{
			this.resourceID = resourceID;
			this.root = root;
		}

		#endregion

		#region Protected methods

		protected void RaiseRuntimeResourceListItemChanged(Dictionary<MetricDescription, object> metrics)
		{
			// The event is raised only when there is a subscriber.
			if (RuntimeResourceListItemChanged != null)
			{
				RuntimeResourceListItemChanged(this, metrics);
			}
		}

		protected void ExtractPoolMetrics(IDictionary<MetricDescription, object> metrics)
		{
			// The cache is cleared first so pools missing from metrics drop out. For every pool
			// known to PoolFactory, the value under that pool's metric key is copied, and then
			// metrics is rewritten through SetPoolMetrics.
			poolMetrics.Clear();
			
			foreach (var pool in PoolFactory.Instance.All)
			{
				var key = PoolMetrics.Instance[pool.ID];
				object value;
				if (metrics.TryGetValue(key, out value)) {
					poolMetrics[key] = value;
				}
			}

			SetPoolMetrics(metrics);
		}

		protected void SetPoolMetrics(IDictionary<MetricDescription, object> metrics)
		{
			// Pool sizes are zeroed while the node is on-demand or media streamable. A cached 10
			// MB is written as StorageSize(0) while IsMediaStreamable is true, and comes back once
			// both flags are false, because the cache keeps the original value.
			metrics[STREAMING_POLICY] = GetStreamingPolicies(this);

			foreach (var kv in poolMetrics) {
				metrics[kv.Key] = !IsOnDemandStreamable && !IsMediaStreamable ? kv.Value : new StorageSize(0);
			}
		}

		/// <summary>
		/// Publishes only the metrics a node state change affects, raises the list-item event once
		/// with all of them, and then passes the change to the base class.
		/// </summary>
		protected override void WhenRuntimeResourceGraphNodeStateChanged(RuntimeResourceGraphNodeStateChangedEventArgs args)
		{
			var change = args.Change;
			var metrics = new Dictionary<MetricDescription, object>();

			// A non-null entity diff means the user entity set changed, so the distinct entity
			// count is republished.
			if (change.UserEntitiesDiff != null)
				metrics[COUNT] = userEntities.Keys.Count;

			// Partitions depend on state streamability and on the streaming-state and
			// template-root sets, so a change in any of these recomputes the whole partition list.
			if (!change.IsStateStreamableChange.IsEmpty ||
			    !DiffListUtil.IsNullOrEmpty(change.StreamingStatesDiff) || !DiffListUtil.IsNullOrEmpty(change.TemplateRootsDiff))
			{
				metrics[PARTITIONS] = GetPartitionMatrix().Partitions.ToList();
			}

			if (!change.HasGlobalUserChange.IsEmpty)
				metrics[GLOBAL] = HasGlobalUser;
			if (!change.HasPotentialInitValuePathChange.IsEmpty)
				metrics[POTENTIAL_INIT_VALUE] = HasPotentialInitValuePath;
			if (!change.IsInitValueChange.IsEmpty)
				metrics[INIT_VALUE] = IsInitValue;
			// These flags decide whether pool sizes are shown or zeroed, so any of them changing
			// rewrites the pool metrics.
			if (!change.HasOnDemandStreamablePathChange.IsEmpty ||
			    !change.HasNonOnDemandStreamablePathChange.IsEmpty ||
			    !change.IsMediaStreamableChange.IsEmpty ||
			    !change.IsAmbiguouslyMediaStreamableChange.IsEmpty ||
			    !change.IsStateStreamableChange.IsEmpty)
			{
				SetPoolMetrics(metrics);
			}

			// No event is raised when nothing relevant changed.
			if (metrics.Count > 0)
			{
				RaiseRuntimeResourceListItemChanged(metrics);
			}

			base.WhenRuntimeResourceGraphNodeStateChanged(args);
		}

		#endregion

		#region Private methods

		private static bool IsEntityTypePathToScene(ResourceReference r, bool sourceHasEntityTypePathToScene)
		{
			// A reference extends an entity-type path only if its source already has one and the
			// reference itself is EntityType.
			return sourceHasEntityTypePathToScene && r.StreamingPolicy == StreamingPolicy.EntityType;
		}

		private static BoolChange GetIsEntityTypePathToSceneChange(ResourceReference reference,
			BoolChange hasEntityTypePathToSceneChange)
		{
			// Evaluates the predicate with the source's old and new flag, so the result says
			// whether this reference's contribution switched. GetOldValue recovers the old source
			// value from the incoming change, given the current one.
			var newSourceValue = reference.Source.HasEntityTypePathToScene;
			var oldSourceValue = hasEntityTypePathToSceneChange.GetOldValue(newSourceValue);

			var oldValue = IsEntityTypePathToScene(reference, oldSourceValue);
			var newValue = IsEntityTypePathToScene(reference, newSourceValue);

			return new BoolChange(oldValue, newValue);
		}

		private static bool IsPotentialInitValuePath(ResourceReference r, bool sourceHasPotentialInitValuePath)
		{
			// Contributes only when the target extension is entitytype, the source has such a path
			// and the reference is an install-time one. The same reference without InstallTime
			// never contributes.
			var ext = r.Target.ID.PlatformNeutralExtension.ToLowerInvariant(); 
			bool b = ext == "entitytype" && sourceHasPotentialInitValuePath && r.InstallTime;

			return b;
		}

		private static BoolChange GetIsPotentialInitValuePathChange(ResourceReference reference,
			BoolChange hasPotentialInitValuePathChange)
		{
			var newSourceValue = reference.Source.HasPotentialInitValuePath;
			var oldSourceValue = hasPotentialInitValuePathChange.GetOldValue(newSourceValue);

			var oldValue = IsPotentialInitValuePath(reference, oldSourceValue);
			var newValue = IsPotentialInitValuePath(reference, newSourceValue);

			return new BoolChange(oldValue, newValue);
		}

		private static bool IsNonEntityTypePathToScene(ResourceReference r, bool sourceHasNonEntityTypePathToScene)
		{
			// A non-entity-type path passes through unconditionally once the source has one;
			// otherwise, any reference whose policy is not EntityType starts one.
			return sourceHasNonEntityTypePathToScene || r.StreamingPolicy != StreamingPolicy.EntityType;
		}

		private static BoolChange GetIsNonEntityTypePathToSceneChange(ResourceReference reference,
			BoolChange hasNonEntityTypePathToSceneChange)
		{
			var newSourceValue = reference.Source.HasNonEntityTypePathToScene;
			var oldSourceValue = hasNonEntityTypePathToSceneChange.GetOldValue(newSourceValue);

			var oldValue = IsNonEntityTypePathToScene(reference, oldSourceValue);
			var newValue = IsNonEntityTypePathToScene(reference, newSourceValue);

			return new BoolChange(oldValue, newValue);
		}

		/// <summary>
		/// Three cases, in order. A root-reference-generating source contributes exactly when this
		/// reference is NonStreamable, ignoring the source's own non-streamable path. An ambiguous
		/// init-value source contributes through a NonStreamable reference. Otherwise the source's
		/// HasNonStreamablePath is passed on. So a root-reference-generating source that has a
		/// non-streamable path, reached through an EntityType reference, yields false.
		/// </summary>
		private static bool IsNonStreamablePath(ResourceReference r, bool sourceIsRootReferenceGeneratingUser, bool sourceIsAmbiguouslyInitValue, bool sourceHasNonStreamablePath)
		{
			if (sourceIsRootReferenceGeneratingUser)
				return r.StreamingPolicy == StreamingPolicy.NonStreamable;

			if (sourceIsAmbiguouslyInitValue && r.StreamingPolicy == StreamingPolicy.NonStreamable)
				return true;

			return sourceHasNonStreamablePath;
		}

		private static BoolChange GetIsNonStreamablePathChange(ResourceReference reference,
			BoolChange isRootReferenceGeneratingUserChange,
			BoolChange isAmbiguouslyInitValueChange,
			BoolChange hasNonStreamablePathChange)
		{
			// Same old/new evaluation as the other helpers, but with three source flags, each
			// recovered separately from its own change.
			var newSourceValue1 = reference.Source.IsRootReferenceGeneratingUser;
			var oldSourceValue1 = isRootReferenceGeneratingUserChange.GetOldValue(newSourceValue1);

			var newSourceValue2 = reference.Source.IsAmbiguouslyInitValue;
			var oldSourceValue2 = isAmbiguouslyInitValueChange.GetOldValue(newSourceValue2);

			var newSourceValue3 = reference.Source.HasNonStreamablePath;
			var oldSourceValue3 = hasNonStreamablePathChange.GetOldValue(newSourceValue3);

			var oldValue = IsNonStreamablePath(reference, oldSourceValue1, oldSourceValue2, oldSourceValue3);
			var newValue = IsNonStreamablePath(reference, newSourceValue1, newSourceValue2, newSourceValue3);

			return new BoolChange(oldValue, newValue);
		}

		private static bool IsOnDemandStreamablePath(ResourceReference r, bool sourceHasOnDemandStreamablePath)
		{
			// On-demand paths are started by an OnDemandStreamable reference or inherited from the
			// source.
			return sourceHasOnDemandStreamablePath || r.StreamingPolicy == StreamingPolicy.OnDemandStreamable;
		}

		private static BoolChange GetIsOnDemandStreamablePathChange(ResourceReference reference,
			BoolChange hasOnDemandStreamablePathChange)
		{
			var newSourceValue = reference.Source.HasOnDemandStreamablePath;
			var oldSourceValue = hasOnDemandStreamablePathChange.GetOldValue(newSourceValue);

			var oldValue = IsOnDemandStreamablePath(reference, oldSourceValue);
			var newValue = IsOnDemandStreamablePath(reference, newSourceValue);

			return new BoolChange(oldValue, newValue);
		}

		private static bool IsNonOnDemandStreamablePath(ResourceReference r, bool sourceHasNonOnDemandStreamablePath)
		{
			// Non-on-demand paths are inherited only through references that are not
			// OnDemandStreamable, so such a reference cuts them off.
			return sourceHasNonOnDemandStreamablePath && r.StreamingPolicy != StreamingPolicy.OnDemandStreamable;
		}

		private static BoolChange GetIsNonOnDemandStreamablePathChange(ResourceReference reference,
			BoolChange hasNonOnDemandStreamablePathChange)
		{
			var newSourceValue = reference.Source.HasNonOnDemandStreamablePath;
			var oldSourceValue = hasNonOnDemandStreamablePathChange.GetOldValue(newSourceValue);

			var oldValue = IsNonOnDemandStreamablePath(reference, oldSourceValue);
			var newValue = IsNonOnDemandStreamablePath(reference, newSourceValue);

			return new BoolChange(oldValue, newValue);
		}

		/// <summary>
		/// Applies added references and then removed ones. All derived flags are snapshotted before
		/// any counter moves, because they are computed from the counters; without the snapshot
		/// every BoolChange would compare a value with itself and no change would be raised.
		/// </summary>
		private void UpdateUserSet(DiffList<ResourceReference> updates)
		{
			var entityUsersChanged = new DiffList<EntityID>();
			var streamingStatesChanged = new DiffList<EntityID>();
			var templateRootsChanged = new DiffList<EntityID>();

			var oldHasEntityTypePathToScene = HasEntityTypePathToScene;
			var oldHasNonEntityTypePathToScene = HasNonEntityTypePathToScene;
			var oldHasNonStreamablePath = HasNonStreamablePath;
			var oldHasPotentialInitValuePath = HasPotentialInitValuePath;
			var oldIsInitValue = IsInitValue;
			var oldIsAmbiguouslyInitValue = IsAmbiguouslyInitValue;
			var oldHasOnDemandStreamablePath = HasOnDemandStreamablePath;
			var oldHasNonOnDemandStreamablePath = HasNonOnDemandStreamablePath;
			var oldHasNonStreamableUser = HasNonStreamableUser;
			var oldHasGlobalUser = HasGlobalUser;
			var oldIsStateStreamable = IsStateStreamable;
			var oldIsRootReferenceGeneratingUser = IsRootReferenceGeneratingUser;
			var oldIsMediaStreamable = IsMediaStreamable;
			var oldIsAmbiguouslyMediaStreamable = IsAmbiguouslyMediaStreamable;

			// Works on a copy and swaps it into users once at the end, so observers of the list
			// see a single replacement.
			var newUsers = new List<ResourceReference>(users);

			foreach (var r in updates.Added)
			{
				var source = r.Source;

				newUsers.Add(r);

				// AddAndReturnAddedKeys filters lazily, so the counter set is updated as the
				// returned sequence is enumerated, here by AddRange. The diff receives only the
				// keys new to this node.
				entityUsersChanged.AddRange(AddAndReturnAddedKeys(userEntities, source.UserEntities.Keys));

				if (IsEntityTypePathToScene(r, r.Source.HasEntityTypePathToScene))
					entityTypePathToSceneCount += 1;
				if (IsNonEntityTypePathToScene(r, r.Source.HasNonEntityTypePathToScene))
					nonEntityTypePathToSceneCount += 1;

				if (IsNonStreamablePath(r, r.Source.IsRootReferenceGeneratingUser, r.Source.IsAmbiguouslyInitValue, r.Source.HasNonStreamablePath))
					nonStreamablePathCount += 1;

				if (IsOnDemandStreamablePath(r, r.Source.HasOnDemandStreamablePath))
					onDemandStreamablePathCount += 1;
				if (IsNonOnDemandStreamablePath(r, r.Source.HasNonOnDemandStreamablePath))
					nonOnDemandStreamablePathCount += 1;

				// User-level flags are counted from the source node itself rather than through a
				// per-reference predicate.
				if (source.HasNonStreamableUser)
					nonStreamableUserCount += 1;
				
				if (source.HasGlobalUser)
					globalUserCount += 1;

				if (IsPotentialInitValuePath(r, r.Source.HasPotentialInitValuePath))
					potentialInitValuePathCount += 1;
				if (!source.IsInitValue)
					nonInitValueUserCount += 1;
	
				userStreamingPolicies.Add(r.StreamingPolicy);

				streamingStatesChanged.AddRange(AddAndReturnAddedKeys(streamingStates, source.StreamingStates.Keys));
				templateRootsChanged.AddRange(AddAndReturnAddedKeys(templateRoots, source.TemplateRoots.Keys));
			}

			// Each removal re-evaluates the same predicates against the source's current flags.
			// Counters stay balanced only if every change to those flags since the add was
			// delivered through UpdateFromUserChange.
			foreach (var r in updates.Removed)
			{
				var source = r.Source;

				newUsers.Remove(r);

				entityUsersChanged.RemoveRange(RemoveAndReturnRemovedKeys(userEntities, source.UserEntities.Keys));

				if (IsEntityTypePathToScene(r, r.Source.HasEntityTypePathToScene))
					entityTypePathToSceneCount -= 1;
				if (IsNonEntityTypePathToScene(r, r.Source.HasNonEntityTypePathToScene))
					nonEntityTypePathToSceneCount -= 1;

				if (IsNonStreamablePath(r, r.Source.IsRootReferenceGeneratingUser, r.Source.IsAmbiguouslyInitValue, r.Source.HasNonStreamablePath))
					nonStreamablePathCount -= 1;

				if (IsOnDemandStreamablePath(r, r.Source.HasOnDemandStreamablePath))
					onDemandStreamablePathCount -= 1;
				if (IsNonOnDemandStreamablePath(r, r.Source.HasNonOnDemandStreamablePath))
					nonOnDemandStreamablePathCount -= 1;

				if (source.HasNonStreamableUser)
					nonStreamableUserCount -= 1;
				
				if (source.HasGlobalUser)
					globalUserCount -= 1;

				if (IsPotentialInitValuePath(r, r.Source.HasPotentialInitValuePath))
					potentialInitValuePathCount -= 1;
				if (!source.IsInitValue)
					nonInitValueUserCount -= 1;

				userStreamingPolicies.Remove(r.StreamingPolicy);

				streamingStatesChanged.RemoveRange(RemoveAndReturnRemovedKeys(streamingStates, source.StreamingStates.Keys));
				templateRootsChanged.RemoveRange(RemoveAndReturnRemovedKeys(templateRoots, source.TemplateRoots.Keys));
			}

			users.Replace(newUsers);

			// Empty diffs are passed as null. The two media-streamable changes are computed here
			// because userStreamingPolicies is changed only in this method.
			var change = new RuntimeResourceGraphNodeStateChange(
				!entityUsersChanged.IsEmpty ? entityUsersChanged : null,
				new BoolChange(oldHasEntityTypePathToScene, HasEntityTypePathToScene),
				new BoolChange(oldHasNonEntityTypePathToScene, HasNonEntityTypePathToScene),
				new BoolChange(oldHasNonStreamablePath, HasNonStreamablePath),
				new BoolChange(oldHasPotentialInitValuePath, HasPotentialInitValuePath),
				new BoolChange(oldIsInitValue, IsInitValue),
				new BoolChange(oldIsAmbiguouslyInitValue, IsAmbiguouslyInitValue),
				new BoolChange(oldHasOnDemandStreamablePath, HasOnDemandStreamablePath),
				new BoolChange(oldHasNonOnDemandStreamablePath, HasNonOnDemandStreamablePath),
				new BoolChange(oldHasNonStreamableUser, HasNonStreamableUser),
				new BoolChange(oldHasGlobalUser, HasGlobalUser),
				new BoolChange(oldIsRootReferenceGeneratingUser, IsRootReferenceGeneratingUser),
				new BoolChange(oldIsMediaStreamable, IsMediaStreamable),
				new BoolChange(oldIsAmbiguouslyMediaStreamable, IsAmbiguouslyMediaStreamable),
				new BoolChange(oldIsStateStreamable, IsStateStreamable),
				!streamingStatesChanged.IsEmpty ? streamingStatesChanged : null,
				!templateRootsChanged.IsEmpty ? templateRootsChanged : null);

			if (!change.IsEmpty)
				RaiseRuntimeResourceGraphNodeStateChanged(change);
		}

		/// <summary>
		/// Handles a change raised by one user's source. The source's new flags are read through
		/// reference.Source, and the incoming change supplies the old ones, so each Get...Change
		/// helper reports whether this reference's contribution turned on or off, and its Delta
		/// adjusts the counter.
		/// </summary>
		private void UpdateFromUserChangeInternal(ResourceReference reference, RuntimeResourceGraphNodeStateChange incoming)
		{
			var oldHasEntityTypePathToScene = HasEntityTypePathToScene;
			var oldHasNonEntityTypePathToScene = HasNonEntityTypePathToScene;
			var oldHasNonStreamablePath = HasNonStreamablePath;
			var oldHasPotentialInitValuePath = HasPotentialInitValuePath;
			var oldIsInitValue = IsInitValue;
			var oldIsAmbiguouslyInitValue = IsAmbiguouslyInitValue;
			var oldHasOnDemandStreamablePath = HasOnDemandStreamablePath;
			var oldHasNonOnDemandStreamablePath = HasNonOnDemandStreamablePath;
			var oldHasNonStreamableUser = HasNonStreamableUser;
			var oldHasGlobalUser = HasGlobalUser;
			var oldIsStateStreamable = IsStateStreamable;
			var oldIsRootReferenceGeneratingUser = IsRootReferenceGeneratingUser;

			var isEntityTypePathToScene = GetIsEntityTypePathToSceneChange(reference, incoming.HasEntityTypePathToSceneChange);
			var isNonEntityTypePathToScene = GetIsNonEntityTypePathToSceneChange(reference, incoming.HasNonEntityTypePathToSceneChange);

			var isNonStreamablePath =
				GetIsNonStreamablePathChange(reference, incoming.IsRootReferenceGeneratingUserChange, incoming.IsAmbiguouslyInitValueChange,
					incoming.HasNonStreamablePathChange);

			var isPotentialInitValuePath = GetIsPotentialInitValuePathChange(reference, incoming.HasPotentialInitValuePathChange);

			var isOnDemandStreamablePath = GetIsOnDemandStreamablePathChange(reference, incoming.HasOnDemandStreamablePathChange);
			var isNonOnDemandStreamablePath = GetIsNonOnDemandStreamablePathChange(reference, incoming.HasNonOnDemandStreamablePathChange);

			// Incoming key diffs are folded into the counter sets, and each result is forwarded as
			// this node's own diff only when it is non-empty.
			var entityUsersChanged = incoming.UserEntitiesDiff != null ? userEntities.UpdateComputeKeyDiff(incoming.UserEntitiesDiff) : null;
			var streamingStatesChanged = incoming.StreamingStatesDiff != null ? streamingStates.UpdateComputeKeyDiff(incoming.StreamingStatesDiff) : null;
			var templateRootsChanged = incoming.TemplateRootsDiff != null ? templateRoots.UpdateComputeKeyDiff(incoming.TemplateRootsDiff) : null;

			entityTypePathToSceneCount += isEntityTypePathToScene.Delta;
			nonEntityTypePathToSceneCount += isNonEntityTypePathToScene.Delta;

			nonStreamablePathCount += isNonStreamablePath.Delta;

			potentialInitValuePathCount += isPotentialInitValuePath.Delta;
			// Subtracted because the counter tracks sources that are not init values: a source
			// becoming an init value yields a positive delta and lowers the count.
			nonInitValueUserCount -= incoming.IsInitValueChange.Delta;

			onDemandStreamablePathCount += isOnDemandStreamablePath.Delta;
			nonOnDemandStreamablePathCount += isNonOnDemandStreamablePath.Delta;

			// These two counters follow the source flags directly, so the incoming delta applies
			// unchanged.
			nonStreamableUserCount += incoming.HasNonStreamableUserChange.Delta;
			globalUserCount += incoming.HasGlobalUserChange.Delta;

			var change = new RuntimeResourceGraphNodeStateChange(
				!DiffListUtil.IsNullOrEmpty(entityUsersChanged) ? entityUsersChanged : null,
				new BoolChange(oldHasEntityTypePathToScene, HasEntityTypePathToScene),
				new BoolChange(oldHasNonEntityTypePathToScene, HasNonEntityTypePathToScene),
				new BoolChange(oldHasNonStreamablePath, HasNonStreamablePath),
				new BoolChange(oldHasPotentialInitValuePath, HasPotentialInitValuePath),
				new BoolChange(oldIsInitValue, IsInitValue),
				new BoolChange(oldIsAmbiguouslyInitValue, IsAmbiguouslyInitValue),
				new BoolChange(oldHasOnDemandStreamablePath, HasOnDemandStreamablePath),
				new BoolChange(oldHasNonOnDemandStreamablePath, HasNonOnDemandStreamablePath),
				new BoolChange(oldHasNonStreamableUser, HasNonStreamableUser),
				new BoolChange(oldHasGlobalUser, HasGlobalUser),
				new BoolChange(oldIsRootReferenceGeneratingUser, IsRootReferenceGeneratingUser),
				BoolChange.Empty,
				BoolChange.Empty,
				new BoolChange(oldIsStateStreamable, IsStateStreamable),
				!DiffListUtil.IsNullOrEmpty(streamingStatesChanged) ? streamingStatesChanged : null,
				!DiffListUtil.IsNullOrEmpty(templateRootsChanged) ? templateRootsChanged : null);

			if (!change.IsEmpty)
				RaiseRuntimeResourceGraphNodeStateChanged(change);
		}

		private static IEnumerable<T> RemoveAndReturnRemovedKeys<T>(CounterSet<T> set, IEnumerable<T> removeList)
		{
			// Keeps items for which set.Remove returns 0, which the removal loop treats as keys no
			// longer present. The filter is deferred, so Remove runs only as the sequence is
			// enumerated.
			return removeList.Where(item => set.Remove(item) == 0);
		}

		private static IEnumerable<T> AddAndReturnAddedKeys<T>(CounterSet<T> set, IEnumerable<T> addList)
		{
			// Keeps items for which set.Add returns 1, which the add loop treats as keys newly
			// present on this node. Add also runs only on enumeration.
			return addList.Where(item => set.Add(item) == 1);
		}

		#endregion

		/// <summary>
		/// Reads the useObsoleteRootReferenceGeneratingMethod application option at construction,
		/// defaulting to false, and logs which rule is active. Every node reads the rule through
		/// the shared Instance.
		/// </summary>
		private sealed class RootReferenceMethodHelper : Singleton<RootReferenceMethodHelper>
		{
			private readonly bool useObsoleteMethod;

			[UsedImplicitly]
			private RootReferenceMethodHelper()
			{
				useObsoleteMethod = G2Application.Instance.GetApplicationOptionBool("useObsoleteRootReferenceGeneratingMethod", false);
				if (useObsoleteMethod) {
					TraceSink.TraceWarning(typeof(RuntimeResourceNode).Name, "Using obsolete method for computing root-reference-generating users."); 
				} else {
					TraceSink.TraceInfo(typeof(RuntimeResourceNode).Name, "Using current method for computing root-reference-generating users.");
				}
			}

			public bool UseObsoleteMethod
			{
				get { return useObsoleteMethod; }
			}
		}
	}
}
