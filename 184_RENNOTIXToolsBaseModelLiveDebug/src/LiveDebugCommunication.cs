using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.Model.LiveDebug
{
	/// <summary>
	/// This class takes care of handling network communication related to live debugging,
	/// in particular updating entities.
	/// </summary>
	internal class LiveDebugCommunication : ManagedStrictDisposable
	{
		private const string SUBSCRIBE_ENTITY_COMMAND = "DebugSubscribeEntity";
		private const string UNSUBSCRIBE_ENTITY_COMMAND = "DebugUnsubscribeEntity";
		private const string UNSUBSCRIBE_ALL_COMMAND = "DebugUnsubscribeAll";
		private const string UPDATE_ENTITY_PROPERTIES_FUNCTION = "DebugUpdateEntity";

		#region Constructors & dispose

		/// <summary>
		/// Registers the update callback at once, so updates for this connection's site reach
		/// OnDebugUpdateEntity as soon as the object exists. The engine is borrowed, not owned.
		/// </summary>
		public LiveDebugCommunication(IEngineController engine, Action<Entity, List<string>, List<object>> entityPropertiesUpdateAction)
		{
			EntityPropertiesUpdateAction = entityPropertiesUpdateAction;
			Engine = engine;
			subscribedEntityMap = new Dictionary<ScopedER64, Entity>();
			RegisterFunctions();
		}

		protected override void DisposeManagedResources()
		{
			UnregisterFunctions();
			// NOTE: Do not dispose the Engine object! It's provided by an outside entity and we're only borrowing it!
		}

		#endregion

		#region Public interface

		/// <summary>
		/// Subscribe for live update (at a given rate) of (any) entity's property values.
		/// </summary>
		/// <param name="entity">Entity whose properties values are to be live updated.</param>
		/// <param name="propertyNames">Names of properties to update. An empty collection means all properties.</param>
		/// <param name="updateInterval">A period of time the update event is to be raised.</param>
		/// <remarks>
		/// Server executes updates <em>approximately</em> at the specified rate.
		/// Property values are returned asynchronously - on function update e.g.
		/// <c>OnDebugUpdateEntity()</c> available from the debug-client's side.
		/// </remarks>
		public void Subscribe(Entity entity, List<string> propertyNames, TimeSpan updateInterval)
		{
			// The scoped reference is the key both for the map and for the remote call, so later
			// updates can be matched back to this entity.
			ScopedER64 entityER = Engine.CalculateScopedER64(entity);
			// Stored before the remote call so that an update arriving right after subscribing
			// already finds its entity. Subscribing the same entity again just overwrites the
			// entry.
			lock (subscribedEntityMap) { subscribedEntityMap[entityER] = entity; }
			// The engine takes the interval in seconds as a double, e.g. 0.2 s for the default
			// rate.
			Connection.CallNoReturn(SUBSCRIBE_ENTITY_COMMAND, entityER, propertyNames, updateInterval.TotalSeconds);
		}

		/// <summary>
		/// Unsubscribe entity from live handling (status updating, live property updating).
		/// </summary>
		/// <param name="entity">Entity to unsubscribe.</param>
		public void Unsubscribe(Entity entity)
		{
			ScopedER64 entityER = Engine.CalculateScopedER64(entity);
			// Removed locally first, so any update still in flight for this entity is dropped with
			// a warning instead of being forwarded.
			lock (subscribedEntityMap) { subscribedEntityMap.Remove(entityER); }
			Connection.CallNoReturn(UNSUBSCRIBE_ENTITY_COMMAND, entityER);
		}

		/// <summary>
		/// Unsubscribe all entities (with their handlers) that are currently subscribed to live handling as if by <see cref="Unsubscribe"/>.
		/// </summary>
		public void UnsubscribeAll()
		{
			Connection.CallNoReturn(UNSUBSCRIBE_ALL_COMMAND);
			lock (subscribedEntityMap) { subscribedEntityMap.Clear(); }
		}

		/// <summary>
		/// Turns an engine-side reference received in update data into an editor entity reference.
		/// </summary>
		internal EntityReference ScopedER64ToEntityReference(ScopedER64 er)
		{
			return Engine.MapEntityReference64(er);
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Handler of a remote request (function call) of updating the entity.
		/// </summary>
		/// <param name="er">Entity reference to live-update.</param>
		/// <param name="names">Names of the property-values being updated.</param>
		/// <param name="values">Property values to update - live data.</param>
		private void OnDebugUpdateEntity(ScopedER64 er, List<string> names, List<object> values)
		{
			// Runs on a background thread, per the registration policy, so the update action is
			// called off the caller's thread.
			Entity entity;
			bool found;
			lock (subscribedEntityMap) { found = subscribedEntityMap.TryGetValue(er, out entity); }
			if (found)
			{
				EntityPropertiesUpdateAction(entity, names, values);
			}
			else
			{
				// Updates can still arrive after an unsubscribe. They are logged and ignored, not
				// treated as errors.
				TraceSink.TraceWarning("Editor", "{0}: ignored - entity ID {1} not subscribed.", "OnDebugUpdateEntity", er.er64.entityID);
			}
		}

		#endregion

		#region Members

		private readonly Dictionary<ScopedER64, Entity> subscribedEntityMap;

		private Action<Entity, List<string>, List<object>> EntityPropertiesUpdateAction { get; set; }
		private IEngineController Engine { get; set; }
		private IEngineConnectionController Connection { get { return Engine.Connection; } }

		#endregion

		#region Remote debug functions registering

		private void RegisterFunctions()
		{
			// Callbacks run on a background thread, so handlers reached through the update action
			// must not assume the thread that subscribed.
			Singleton<RemoteCallManager>.Instance.RegisterFunction(
				UPDATE_ENTITY_PROPERTIES_FUNCTION,
				new VoidFunc<ScopedER64, List<string>, List<object>>(OnDebugUpdateEntity),
				Connection.SiteName,
				RemoteCallManager.CallThreadPolicy.CallOnBackgroundThread);
		}

		private void UnregisterFunctions()
		{
			// Uses the same name and site as the registration. Connection must still be reachable
			// when this object is disposed.
			Singleton<RemoteCallManager>.Instance.UnregisterFunction(UPDATE_ENTITY_PROPERTIES_FUNCTION, Connection.SiteName);
		}

		#endregion

	}
}
