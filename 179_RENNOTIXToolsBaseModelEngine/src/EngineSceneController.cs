/*
 * Forwards scene edits from the editor to a connected engine and returns the engine's pin signals
 * and state updates to editor listeners. Outgoing methods convert editor entity IDs to runtime IDs
 * through the owning EngineController and issue named remote calls on its connection. Batch
 * commits with nothing in them send nothing. Connections that may be intercepted are tracked in an
 * InterceptionMap, so the interception IDs that come back with pin signals can be resolved into
 * events. Pin signals and state updates reach HandleOutputPinsSignaled and
 * HandleStateUpdateSignaled, where they are buffered under their own locks. A Windows Forms timer
 * drains these buffers every 250 ms; it is created on a Connected status and disposed on
 * NotConnected.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
namespace RENNOTIX.ToolsBase.Model.Engine {
	public sealed class EngineSceneController : DisposableUtil.ManagedStrictDisposable, IEngineSceneController, IEngineSceneControllerList {
		const bool ENABLE_BINARY = false;
		/// <summary>
		/// Holds connection interception registrations. The create and set-intercepted batch
		/// commits fill it, entity deletes and connection removals unregister entries, and
		/// ClearPinSignalLoggingBuffers clears it.
		/// </summary>
		InterceptionMap interceptionMap = new InterceptionMap();
		// Managed event logging buffer
		readonly object pinSignalEventQueueMutex = new object();
		/// <summary>
		/// Resolved pin signal events waiting for the next timer tick. It is guarded by
		/// pinSignalEventQueueMutex so that HandleOutputPinsSignaled can append while the tick
		/// handler drains it.
		/// </summary>
		readonly List<PinSignaledEventArgs> pinSignalEventQueue = new List<PinSignaledEventArgs>();
		/// <summary>
		/// Running total of interception IDs received, advanced with Interlocked.Add and passed to
		/// Resolve. No method here resets it, so the count continues across resets and
		/// reconnections.
		/// </summary>
		int pinSignalEventIndex = 0;
		public event PinsSignaledHandler PinsSignaled;

		/// <summary>
		/// Created in StartPinSignalProcessing and released in StopPinSignalProcessing. The tick
		/// handler treats null as "no dispatching active".
		/// </summary>
		System.Windows.Forms.Timer pinSignalDispatchTimer;

		//state updating
		readonly object stateUpdateMutex = new object();
		/// <summary>
		/// Starts true, so the first tick after construction raises StateUpdate once even if no
		/// update has arrived, giving listeners an empty dictionary.
		/// </summary>
		bool stateUpdatePending = true;
		/// <summary>
		/// Latest state string per entity since the last tick, guarded by stateUpdateMutex. A tick
		/// that finds stateUpdatePending copies the contents and then clears the dictionary.
		/// </summary>
		readonly Dictionary<EntityReference, string> incommingStateUpdates = new Dictionary<EntityReference, string>();
		public event StateUpdateHandler StateUpdate;

		public event EventHandler StatesReset;

		public event EntityPropertyChangedEventHandler EntityPropertyChanged;

		readonly EngineController engine;

		/// <summary>
		/// Subscribes to connection status changes so the dispatch timer starts and stops with the
		/// connection.
		/// </summary>
		internal EngineSceneController(EngineController engine) {
			this.engine = engine;
			engine.Connection.EngineConnectionChanged += engine_Connection_EngineConnectionChanged;
		}

		#region methods
		/// <summary>
		/// Raised synchronously on whichever thread calls HandleSetEntityProperty; it does not go
		/// through the timer.
		/// </summary>
		void OnEntityPropertyChanged(EntityPropertyChangedEventArgs args) {
			EntityPropertyChanged?.Invoke(this, args);
		}
		#endregion

		#region IEngineSceneControllerList Members
		/// <summary>
		/// Lock updating of initialzation, this must be called before sending in any commands for an edit session atomic editing step,
		/// as this stops the updating of Entity initialization until UnlockEntityInitialization is called. This allows the creation of 
		/// circular references. Do not set positions etc. when this lock is active.
		/// </summary>
		public void LockEntityInitialization(List<ulong> scopePath) {
			this.engine.Connection.CallNoReturn(false, "LockEntityInitialization", scopePath);
		}
		/// <summary>
		/// Update everything that is needed once circular reference creation is complete.
		/// </summary>
		public void UnlockEntityInitialization(List<ulong> scopePath) {
			this.engine.Connection.CallNoReturn(false, "UnlockEntityInitialization", scopePath);
		}
		/// <summary>
		/// Expand the scope of the entities
		/// </summary>
		public void ExpandScope(List<ulong> scopePath) {
			// The scope calls send the scope path unchanged and map no entity IDs.
			this.engine.Connection.CallNoReturn(false, "ExpandScope", scopePath);
		}
		public void CloseScope(List<ulong> scopePath) {
			this.engine.Connection.CallNoReturn(false, "CloseScope", scopePath);
		}
		/// <summary>
		/// set scope every time we switch a scope or switch between engines
		/// </summary>
		public void SetCurrentScope(List<ulong> scopePath) {
			this.engine.Connection.CallNoReturn(false, "SetCurrentScope", scopePath);
		}

		/// <summary>
		/// A call back used in the reset case
		/// </summary>
		public void RequestSceneResetComplete() {
			this.engine.Connection.CallNoReturn(false, "RequestSceneResetComplete");
		}
		#endregion
		#region IEngineSceneController methods

		#region Create and delete.
		/// <summary>
		/// Both the new IDs and their parent IDs are mapped to runtime IDs before the single
		/// CreateEntities call.
		/// </summary>
		public void CommitBatch(CreateEntityBatch batch) {
			if (batch.BatchSize > 0) {
				this.engine.Connection.CallNoReturn(false, "CreateEntities", batch.scopePath, batch.EntityTypeResources, engine.EntityIDsToRuntimeIDs(batch.IDs), batch.DebugNames, engine.EntityIDsToRuntimeIDs(batch.Parents));
			}
		}
		/// <summary>
		/// There is no empty check here, unlike the batch commits, so an empty collection still
		/// produces a remote call.
		/// </summary>
		public void InitEntities(List<ulong> scopePath, ICollection<EntityID> ids) {
			this.engine.Connection.CallNoReturn(false, "InitEntities", scopePath, engine.EntityIDsToRuntimeIDs(ids));
		}
		public void PostInitAndActivateEntity(List<ulong> scopePath, ICollection<EntityID> ids) {
			this.engine.Connection.CallNoReturn(false, "PostInitAndActivateEntity", scopePath, engine.EntityIDsToRuntimeIDs(ids));
		}
		public void DeleteEntities(List<ulong> scopePath, IEnumerable<EntityID> entities) {
			// Each entity's interception entries are unregistered before the delete is sent, so
			// the map does not keep entries for entities the engine is told to remove.
			entities.Run(interceptionMap.Unregister);
			this.engine.Connection.CallNoReturn(false, "DeleteEntities", scopePath, engine.EntityIDsToRuntimeIDs(entities));
		}
		#endregion Create and delete.

		#region Hierarchy.
		/// <summary>
		/// Entities and parents are mapped separately and sent as two lists, in the order given.
		/// </summary>
		public void SetEntityParents(List<ulong> scopePath, ICollection<EntityID> entities, ICollection<EntityID> parents) {
			this.engine.Connection.CallNoReturn(false, "SetEntityParents", scopePath, engine.EntityIDsToRuntimeIDs(entities), engine.EntityIDsToRuntimeIDs(parents));
		}
		public void ClearEntityParents(List<ulong> scopePath, ICollection<EntityID> entities) {
			this.engine.Connection.CallNoReturn(false, "ClearEntityParents", scopePath, engine.EntityIDsToRuntimeIDs(entities));
		}
		#endregion Heirarchy.

		#region Properties.
		public void CommitBatch(SetEntityPropertyBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}

			// PropertyValues is cast to List<object>, so a batch holding any other collection type
			// throws InvalidCastException here. This overload of CallNoReturn is used without the
			// leading false argument.
			this.engine.Connection.CallNoReturn(
				"SetManyProperties",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.Entities),
				batch.EntityPropertyCounts,
				batch.PropertyNames,
				this.engine.MapPropertyValues((List<object>)batch.PropertyValues));
		}
		#endregion Properties.

		#region Transformation.
		internal Matrix43 GetObjectToWorldMatrix(EntityID entity) {
			// Wraps the entity in a one-element array and takes the first matrix. If the engine
			// call fails, the fallback below yields the identity matrix.
			return this.GetObjectToWorldMatrices(new EntityID[] { entity })[0];
		}
		public List<Matrix43> GetObjectToWorldMatrices(ICollection<EntityID> entities) {
			//assume no value in the list will be null
			List<Matrix43> ret = (List<Matrix43>)this.engine.Connection.CallIgnoreErrors("GetObjectToWorldMatrices", engine.EntityIDsToRuntimeIDs(entities));
			// The cast above requires the engine result to be a List<Matrix43> or null. The
			// assertion checks that a non-null result has one matrix per entity.
			G2Debug.Assert(ret == null || entities.Count == ret.Count);
			// A null result from CallIgnoreErrors is replaced by identity matrices, one per
			// entity. For three entities the caller gets three Matrix43.Identity values rather
			// than null.
			return ret ?? ListUtil.Repeat<Matrix43>(entities.Count, Matrix43.Identity);
		}
		internal void SetObjectToWorldMatrix(EntityID entity, Matrix43 objectToWorldMatrix) {
			EntityID[] entities = { entity };
			Matrix43[] matrices = { objectToWorldMatrix };
			this.SetObjectToWorldMatrices(entities, matrices);
		}
		public void SetObjectToWorldMatrices(ICollection<EntityID> entities, ICollection<Matrix43> matrices) {
			G2Debug.Assert(entities.Count == matrices.Count);
			// The matrices are copied into a new List before sending, so any ICollection
			// implementation can be passed.
			this.engine.Connection.CallNoReturn(false, "SetObjectToWorldMatrices", engine.EntityIDsToRuntimeIDs(entities), new List<Matrix43>(matrices));
		}
		#endregion

		/// <summary>
		/// Clears queued pin signals and interception registrations before raising StatesReset, so
		/// listeners rebuilding state are not then handed events queued before the reset.
		/// StatesReset is raised with null event args.
		/// </summary>
		internal void Reset(bool freeResources) {
			ClearPinSignalLoggingBuffers();

			// Tell listeners that the engine scene's in-memory states were reset.
			StatesReset?.Invoke(this, null);
		}

		public void CommitBatch(CreateConnectionBatch batch, bool intercept) {
			if (batch.BatchSize == 0) {
				return;
			}
			uint interceptionID;
			// Set decides whether the engine must be told; when it returns false, nothing is sent.
			// Interception IDs of this kind arrive later in HandleOutputPinsSignaled, where the
			// map resolves them.
			if (interceptionMap.Set(batch, intercept, out interceptionID)) {
				this.engine.Connection.CallNoReturn(false, "CreateConnections",
					batch.scopePath,
					this.engine.EntityIDsToRuntimeIDs(batch.SourceEntities),
					batch.SourcePinNames,
					this.engine.EntityIDsToRuntimeIDs(batch.DestinationEntities),
					batch.DestinationPinNames,
					interceptionID);
			}
		}
		/// <summary>
		/// Follows the same flow as the CreateConnectionBatch commit, but changes the interception
		/// state of existing connections.
		/// </summary>
		public void CommitBatch(SetConnectionInterceptedBatch batch, bool intercept) {
			if (batch.BatchSize == 0) {
				return;
			}
			uint interceptionID;
			if (interceptionMap.Set(batch, intercept, out interceptionID)) {
				this.engine.Connection.CallNoReturn(false, "SetConnectionsIntercepted",
					batch.scopePath,
					this.engine.EntityIDsToRuntimeIDs(batch.SourceEntities),
					batch.SourcePinNames,
					this.engine.EntityIDsToRuntimeIDs(batch.DestinationEntities),
					batch.DestinationPinNames,
					interceptionID);
			}
		}
		public void CommitBatch(RemoveConnectionBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			// The four lists are read in parallel, bounded by SourceEntities.Count. Each
			// connection is unregistered locally before the engine removal is sent.
			for (int i = 0; i < batch.SourceEntities.Count; i++) {
				interceptionMap.Unregister(
					batch.SourceEntities[i],
					batch.SourcePinNames[i],
					batch.DestinationEntities[i],
					batch.DestinationPinNames[i]);
			}
			this.engine.Connection.CallNoReturn(false, "RemoveConnections",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.SourceEntities),
				batch.SourcePinNames,
				this.engine.EntityIDsToRuntimeIDs(batch.DestinationEntities),
				batch.DestinationPinNames);
		}

		#region LWF Pins
		/// <summary>
		/// Forward batches are not recorded in interceptionMap; they only map entity IDs and pass
		/// pin names through.
		/// </summary>
		public void CommitBatch(AddInputPinForwardBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "AddInputForwards",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.SourceEntities),
				batch.SourcePinNames,
				this.engine.EntityIDsToRuntimeIDs(batch.DestinationEntities),
				batch.DestinationPinNames);
		}
		public void CommitBatch(AddOutputPinForwardBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "AddOutputForwards",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.SourceEntities),
				batch.SourcePinNames,
				this.engine.EntityIDsToRuntimeIDs(batch.DestinationEntities),
				batch.DestinationPinNames);
		}
		public void CommitBatch(RemoveOutputPinForwardBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "RemoveOutputForwards",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.SourceEntities),
				batch.SourcePinNames,
				this.engine.EntityIDsToRuntimeIDs(batch.DestinationEntities),
				batch.DestinationPinNames);
		}
		#endregion

		#region Sequence Preview
		/// <summary>
		/// Sequence preview calls take a single entity and no scope path; the entity is mapped with
		/// EntityIDToRuntimeID.
		/// </summary>
		public void SequenceEnablePreview(EntityID sequenceEntity, bool enable) {
			this.engine.Connection.CallNoReturn(false, "SequenceEnablePreview",
				this.engine.EntityIDToRuntimeID(sequenceEntity),
				enable);
		}
		public void SequenceSetPreviewTime(EntityID sequenceEntity, GameTime newTime, bool dueToLoop) {
			this.engine.Connection.CallNoReturn(false, "SequenceSetPreviewTime",
				this.engine.EntityIDToRuntimeID(sequenceEntity),
				newTime,
				dueToLoop);
		}
		public void SequenceSetForce2DSounds(EntityID sequenceEntity, bool enable) {
			this.engine.Connection.CallNoReturn(false, "SequenceSetForce2DSounds",
				this.engine.EntityIDToRuntimeID(sequenceEntity),
				enable);
		}
		public void SequenceSetPreviewPlayState(EntityID sequenceEntity, SequencePreviewState state) {
			this.engine.Connection.CallNoReturn(false, "SequenceSetPreviewPlayState",
				this.engine.EntityIDToRuntimeID(sequenceEntity),
				state);
		}
		#endregion Sequence Preview

		#region Composite
		public void CommitBatch(AddPropertyAliasBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "AddPropertyAliases",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.AliasEntities),
				batch.AliasNames,
				this.engine.EntityIDsToRuntimeIDs(batch.Entities),
				batch.PropertyNames);
		}
		public void CommitBatch(AddExposedEntityBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			// NewValues are entity references rather than IDs, so they go through
			// MapEntityReferences64 instead of EntityIDsToRuntimeIDs.
			this.engine.Connection.CallNoReturn(false, "AddExposedEntities",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.CompositeEntities),
				batch.ExposedNames,
				this.engine.MapEntityReferences64(batch.NewValues));
		}
		public void CommitBatch(AddExposedInterfaceBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "AddExposedInterfaces",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.CompositeEntities),
				batch.InterfaceNames,
				this.engine.EntityIDsToRuntimeIDs(batch.InterfaceEntities));
		}
		#endregion

		#region Test Harness
		/// <summary>
		/// Signal an input pin with no data. This will be added to LWF list.
		/// </summary>
		public void SignalInputPin(List<ulong> scopePath, string pinName, EntityID s) {
			this.engine.Connection.CallNoReturn(false, "SignalVoidInputPin", scopePath, pinName, this.engine.EntityIDToRuntimeID(s));
		}
		/// <summary>
		/// Signal an input pin with data. This will be added to LWF list.
		/// </summary>
		public void SignalInputPin(List<ulong> scopePath, string pinName, EntityID s, object data) {
			// Unlike the void variant, the payload is first converted with MapPropertyValue, and
			// CallNoReturn is called without the leading false argument.
			this.engine.Connection.CallNoReturn(
				"SignalInputPin",
				scopePath,
				pinName,
				this.engine.EntityIDToRuntimeID(s),
				this.engine.MapPropertyValue(data));
		}
		/// <summary>
		/// Signal an output pin with no data.
		/// </summary>
		public void SignalOutputPin(List<ulong> scopePath, string pinName, EntityID s) {
			this.engine.Connection.CallNoReturn(false, "SignalVoidOutputPin", scopePath, pinName, this.engine.EntityIDToRuntimeID(s));
		}
		/// <summary>
		/// Signal an output pin with data.
		/// </summary>
		public void SignalOutputPin(List<ulong> scopePath, string pinName, EntityID s, object data) {
			// Same conversion and call form as the data variant of SignalInputPin, but for an
			// output pin.
			this.engine.Connection.CallNoReturn(
				"SignalOutputPin",
				scopePath,
				pinName,
				this.engine.EntityIDToRuntimeID(s),
				this.engine.MapPropertyValue(data));
		}
		#endregion

		public void CommitBatch(AddToEntitySubsetBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "AddEntitiesToSubsets",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.CompositeEntities),
				batch.SubsetNames,
				batch.EntityCounts,
				this.engine.EntityIDsToRuntimeIDs(batch.Entities));
		}
		public void CommitBatch(SetEntitySubsetFlagsBatch batch) {
			if (batch.BatchSize == 0) {
				return;
			}
			this.engine.Connection.CallNoReturn(false, "SetEntitiesSubsetFlags",
				batch.scopePath,
				this.engine.EntityIDsToRuntimeIDs(batch.CompositeEntities),
				batch.SubsetNames,
				batch.Flags);
		}
		public void SetEditorHidden(List<ulong> scopePath, IEnumerable<EntityID> entities, IEnumerable<bool> hiddenState) {
			// hiddenState is materialized into a List before the call; entities and states go out
			// as two separate sequences.
			List<bool> hiddenStateList = new List<bool>(hiddenState);
			this.engine.Connection.CallNoReturn(false, "SetEditorHidden", scopePath, this.engine.EntityIDsToRuntimeIDs(entities), hiddenStateList);
		}
		public void SetEntityDebugName(List<ulong> scopePath, EntityID entity, string newName) {
			this.engine.Connection.CallNoReturn(false, "SetEntityDebugName", scopePath, this.engine.EntityIDToRuntimeID(entity), newName);
		}
		public void SetEntityReadOnlyFlag(List<ulong> scopePath, EntityID entity, bool val) {
			this.engine.Connection.CallNoReturn(false, "SetEntityReadOnlyFlag", scopePath, this.engine.EntityIDToRuntimeID(entity), val);
		}
		public void RemoveEntityReadOnlyFlag(List<ulong> scopePath, EntityID entity) {
			this.engine.Connection.CallNoReturn(false, "RemoveEntityReadOnlyFlag", scopePath, this.engine.EntityIDToRuntimeID(entity));
		}
		#endregion
		#region ILiveConsole event handlers
		public event TryMakeModifiableHandler TryMakeModifiable;
		/// <summary>
		/// References are mapped only when a handler is attached, so nothing is converted when
		/// there are no listeners.
		/// </summary>
		internal void OnTryMakeModifiable(List<ScopedER64> entityReferences) {
			if (TryMakeModifiable != null) {
				this.TryMakeModifiable(this.engine.MapEntityReferences64(entityReferences));
			}
		}
		/// <summary>
		/// The entity and any entity-reference value are mapped using the scope path of scopedER64.
		/// A single ER64 becomes one mapped reference and a List&lt;ER64&gt; becomes a mapped list;
		/// other values pass through unchanged.
		/// </summary>
		internal void HandleSetEntityProperty(ScopedER64 scopedER64, string propertyName, object value) {
			EntityReference entity = this.engine.MapEntityReference64(scopedER64);
			if (value is ER64) {
				value = this.engine.MapEntityReference64(scopedER64.scopePath, (ER64)value);
			} else if (value is List<ER64>) {
				value = this.engine.MapEntityReferences64(scopedER64.scopePath, (List<ER64>)value);
			}
			var eventArgs = new EntityPropertyChangedEventArgs(entity, propertyName, value);
			OnEntityPropertyChanged(eventArgs);
		}
		internal void HandleOutputPinsSignaled(uint frameIndex, List<uint> interceptionIDs, List<object> args) {
			// Interlocked.Add reserves a range for this call and returns the total after adding.
			// For example, with the index at 10 and three IDs, slotIndex is 13. Resolve runs
			// outside the lock; only the append is locked.
			int slotIndex = Interlocked.Add(ref this.pinSignalEventIndex, interceptionIDs.Count);
			var newPinSignaledEvents
				= interceptionMap.Resolve(slotIndex, interceptionIDs, args);
			lock (this.pinSignalEventQueueMutex) {
				this.pinSignalEventQueue.AddRange(newPinSignaledEvents);
			}
		}
		internal void HandleStateUpdateSignaled(ScopedER64 engineEntityRef, string sValue) {
			EntityReference entity = this.engine.MapEntityReference64(engineEntityRef);
			// References that map to a null entity are dropped without marking an update as
			// pending.
			if (entity.IsNull) {
				return;
			}
			lock (this.stateUpdateMutex) {
				// The flag is set under the same lock as the dictionary, so the tick sees both
				// together.
				this.stateUpdatePending = true;
				//last one wins
				if (incommingStateUpdates.ContainsKey(entity)) {
					// If "A" and then "B" arrive for one entity before a tick, listeners receive
					// only "B".
					incommingStateUpdates[entity] = sValue;
				} else {
					incommingStateUpdates.Add(entity, sValue);
				}
			}
		}
		#endregion
		#region IEngineSceneController Members

		/// <summary>
		/// Set the unlocked or unlocked override state of the passed in entity.
		/// </summary>
		/// <param name="s">The commerce unlockable entity to set</param>
		/// <param name="bOnlineOverride">True to only affect the in game online unlocked state (true = in game)</param>
		/// <param name="bUnlocked">True if this entity is to be considered unlocked for progress calculation ( don't effect progress if online override is true )</param>
		public void SetProgressUnlock(EntityReference s, Boolean bOnlineOverride, Boolean bUnlocked) {
			this.engine.Connection.CallNoReturn(false, "SetProgressUnlock",
				this.engine.MapEntityReference64(s), bOnlineOverride, bUnlocked);
		}

		/// <summary>
		/// Called to begin a reload that doesn't return control to the editor at all at the end. This
		/// is used by SPU Config to rebuild the entire scene state on the editor under another set of settings.
		/// </summary>
		public void BeginReload() {
			this.engine.Connection.CallNoReturn(false, "BeginReload");
		}

		/// <summary>
		/// Called to end a reload initiated with BeginReload. 
		/// </summary>
		public void EndReload() {
			this.engine.Connection.CallNoReturn(false, "EndReload");
		}
		/// <summary>
		/// Called to end a scene load after animations etc. are loaded
		/// </summary>
		public void EndSceneLoad() {
			this.engine.Connection.CallNoReturn(false, "EndSceneLoad");
		}
		#endregion
		protected override void DisposeManagedResources() {
		}
		#region Pin Signaling Timing
		/// <summary>
		/// Any status other than Connected or NotConnected leaves the timer as it is and reports
		/// through G2Debug.Fail.
		/// </summary>
		void engine_Connection_EngineConnectionChanged(EngineController source, EngineConnectionStatus connectionStatus) {
			switch (connectionStatus) {
				case EngineConnectionStatus.Connected:
					this.StartPinSignalProcessing();
					break;
				case EngineConnectionStatus.NotConnected:
					this.StopPinSignalProcessing();
					break;
				default:
					G2Debug.Fail(string.Format("Unknown connection status {0}", connectionStatus));
					break;
			}
		}
		void StartPinSignalProcessing() {
			// Buffers are emptied first so that nothing queued before this connection is delivered
			// by the new timer.
			ClearPinSignalLoggingBuffers();
			// A Windows Forms timer raises Tick on the message loop of the thread that creates it,
			// so the events below reach listeners there. The 250 ms interval sets how often queued
			// signals and state updates are delivered.
			this.pinSignalDispatchTimer = new System.Windows.Forms.Timer {
				Interval = 250
			};
			this.pinSignalDispatchTimer.Tick += this.pinSignalDispatchTimer_Tick;
			this.pinSignalDispatchTimer.Start();
		}
		void StopPinSignalProcessing() {
			if (this.pinSignalDispatchTimer != null) {
				// The handler is detached and the timer stopped before it is released, so no
				// further ticks reach this instance.
				this.pinSignalDispatchTimer.Tick -= this.pinSignalDispatchTimer_Tick;
				this.pinSignalDispatchTimer.Stop();
				DisposableUtil.DisposeAndNull(ref this.pinSignalDispatchTimer);
			}
		}
		void ClearPinSignalLoggingBuffers() {
			lock (this.pinSignalEventQueueMutex) {
				this.pinSignalEventQueue.Clear();
			}
			interceptionMap.Clear();
		}
		void pinSignalDispatchTimer_Tick(object sender, EventArgs e) {
			// Returns early for a tick that arrives after the timer has been released.
			if (this.pinSignalDispatchTimer == null) {
				return;
			}
			List<PinSignaledEventArgs> pinSignaledEvents;
			lock (this.pinSignalEventQueueMutex) {
				// The queue is copied and emptied inside the lock, so PinsSignaled handlers run
				// without holding it and producers wait only for the copy.
				pinSignaledEvents = this.pinSignalEventQueue.ToList();
				this.pinSignalEventQueue.Clear();
			}

			lock (this.stateUpdateMutex) {
				// When no update has arrived since the last tick, the flag is false and no
				// StateUpdate is raised.
				if (this.stateUpdatePending) {
					Dictionary<EntityReference, string> newStates
						= this.incommingStateUpdates.ToDictionary(kv => kv.Key, kv => kv.Value);
					this.incommingStateUpdates.Clear();
					this.stateUpdatePending = false;
					// StateUpdate handlers run while stateUpdateMutex is held, so
					// HandleStateUpdateSignaled waits until they return.
					if (this.StateUpdate != null) {
						this.StateUpdate(newStates);
					}
				}
			}
			// State updates are delivered even on ticks with no pin signals; only PinsSignaled is
			// skipped when the batch is empty.
			if (pinSignaledEvents.Count == 0) {
				return;
			}
			this.RaisePinSignaled(pinSignaledEvents);
		}
		void RaisePinSignaled(IEnumerable<PinSignaledEventArgs> pinSignaledEvents) {
			// The whole batch from one tick is delivered in a single call.
			if (this.PinsSignaled != null) {
				this.PinsSignaled(pinSignaledEvents);
			}
		}
		#endregion
	}
}
