using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.LiveDebug
{
	/// <summary>
	/// Class holding an entity and data collection of event handlers related to the entity's updates. 
	/// </summary>
	public class Subscription
	{
		/// <summary>
		/// The subscribed entity.
		/// </summary>
		public Entity Entity { get; private set; }

		/// <summary>
		/// Handlers are keyed by their delegate's target object, so each object can hold one
		/// handler per subscription. A static method has no target and is keyed by the method.
		/// </summary>
		private readonly Dictionary<object, Event> events = new Dictionary<object, Event>();

		/// <summary>
		/// Shortest update interval registered to this entity.
		/// </summary>
		public TimeSpan UpdateInterval
		{
			get
			{
				// With no handlers the interval is zero. Otherwise it is the shortest requested,
				// e.g. 0.2 s and 1 s give 0.2 s.
				return EnumerableUtil.IsEmpty(events)
					? TimeSpan.Zero
					: events.Select(event_ => event_.Value.updateInterval).Min();
			}
		}

		/// <summary>
		/// Iterate available entity properties by their names.
		/// </summary>
		internal IEnumerable<string> PropertyNames
		{
			get { return Entity.PropertyInfos.Select(x => x.Name); }
		}

		#region Construction

		internal Subscription(Entity entity, TimeSpan updateInterval, LiveDebugManager.UpdateEntityEventHandler handler)
		{
			Entity = entity;
			Add(updateInterval, handler);   // Just add our event listener by default.
		}

		/// <summary>
		/// Register a new event-handler and update interval with this entity this subscription is made for.
		/// </summary>
		/// <param name="updateInterval">Requested update interval for the update event.</param>
		/// <param name="handler">Handler to be triggered on every update event.</param>
		/// <returns>
		/// <c>true</c> if the entity was not registered before and the associated debug update should be issued,
		/// <c>false</c> otherwise.
		/// </returns>
		internal bool Add(TimeSpan updateInterval, LiveDebugManager.UpdateEntityEventHandler handler)
		{
			// A second handler from the same target object is ignored, and its interval is not
			// recorded.
			if (events.ContainsKey(KeyOf(handler)))
			{
				return false;
			}

			// Returns true only for the first handler, which tells the caller to start engine
			// updates.
			bool startUpdate = EnumerableUtil.IsEmpty(events);
			var intervalAndEvent = new Event();
			intervalAndEvent.eventHandler += handler;
			intervalAndEvent.updateInterval = updateInterval;

			events[KeyOf(handler)] = intervalAndEvent;

			return startUpdate;
		}

		/// <summary>
		/// Dictionary key for a handler: its target object, or its method when the handler is static.
		/// </summary>
		private static object KeyOf(LiveDebugManager.UpdateEntityEventHandler handler)
		{
			return handler.Target ?? handler.Method;
		}

		/// <summary>
		/// Remove event handler form this subscription.
		/// </summary>
		/// <param name="handler">Handler being removed.</param>
		/// <returns>
		/// <c>true</c> if the subscription is now empty and should be erased,
		/// <c>false</c> if there are still subscribers for this entity.
		/// </returns>
		internal bool Remove(LiveDebugManager.UpdateEntityEventHandler handler)
		{
			// Removes whichever handler is registered for this target, even if it is a different
			// method.
			events.Remove(KeyOf(handler));
			return EnumerableUtil.IsEmpty(events);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Invoke the handler bound to this entity.
		/// </summary>
		internal void InvokeHandlers()
		{
			// Handlers are invoked from a copy, so a handler that subscribes or unsubscribes
			// during the call does not break the loop.
			var eventList = new List<Event>(events.Values);
			foreach (Event event_ in eventList)
			{
				event_.Invoke(Entity);
			}
		}

		private class Event
		{
			public event LiveDebugManager.UpdateEntityEventHandler eventHandler;
			public TimeSpan updateInterval;
			public void Invoke(Entity entity)
			{
				eventHandler(entity);
			}
		}

		#endregion

	}
}
