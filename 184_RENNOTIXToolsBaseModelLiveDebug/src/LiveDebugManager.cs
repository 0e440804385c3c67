using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.ToolsBase.Model.LiveDebug
{
	#region Managers

	/// <summary>
	/// This class implements live-debugging logic.
	/// </summary>
	public sealed class LiveDebugManager : Singleton<LiveDebugManager>
	{
		#region Types & Constants

		/// <summary>
		/// Default update interval for live debugging.
		/// </summary>
		public static readonly TimeSpan DEFAULT_UPDATE_INTERVAL = TimeSpan.FromSeconds(0.2);
		#endregion

		#region Constructors

		/// <summary>
		/// Private because the single instance is obtained through the Singleton base.
		/// </summary>
		private LiveDebugManager()
		{
			subscriptions = new Dictionary<Entity, Subscription>();
			propertiesLiveValues = new Dictionary<Entity, Dictionary<string, object>>();
		}

		#endregion

		#region Public interface

		/// <summary>
		/// Supplies a running engine controller.
		/// </summary>
		/// <param name="engine">Engine that is running now.</param>
		public void ConnectEngine(IEngineController engine)
		{
			// A new communication object is made per engine connection. Subscriptions kept from
			// earlier are then sent again, which also gives each one a fresh, empty value store.
			Communication = new LiveDebugCommunication(engine, HandleEntityPropertiesUpdate);
			Resubscribe();
		}

		/// <summary>
		/// Invoke when the engine is no longer available.
		/// </summary>
		public void DisconnectEngine()
		{
			// Values are cleared and handlers notified before the connection closes, so listeners
			// see empty values rather than stale ones.
			ClearSubscribersProperties();
			CloseCommunication();
		}

		/// <summary>
		/// Handler of property update commands.
		/// </summary>
		/// <param name="entity">Entity whose properties were updated.</param>
		/// <param name="names">List of property names, every entry is paired with correcponding data in the <c>values</c> parameter.</param>
		/// <param name="values">List of values, every entry is paired with the corresponding name in the <c>names</c> parameter.</param>
		public void HandleEntityPropertiesUpdate(Entity entity, List<string> names, List<object> values)
		{
			// Updates that arrive after disconnect, or for entities already unsubscribed, are
			// dropped.
			if (Communication != null)
			{
				Subscription subscription;
				if (subscriptions.TryGetValue(entity, out subscription))
				{
					UpdateProperties(subscription, names, values);
				}
			}
		}

		/// <summary>
		/// Subscribe to get live update of an entity with default update rate set.
		/// </summary>
		/// <param name="entity">Entity to pick live values for.</param>
		/// <param name="handler">Handler that is to be triggered on each debug-update.</param>
		public void Subscribe(Entity entity, UpdateEntityEventHandler handler)
		{
			Subscribe(entity, handler, DEFAULT_UPDATE_INTERVAL);
		}

		/// <summary>
		/// Subscribe to get live update of an entity.
		/// </summary>
		/// <param name="entity">Entity to pick live values for.</param>
		/// <param name="handler">Handler that is to be triggered on each debug-update.</param>
		/// <param name="updateInterval">Update rate - the time between each pair of subsequent updates.</param>
		/// <remarks>
		/// The engine tries to (but not always can) collect update data at the requested update rate.
		/// Handlers are invoked after the update data is loaded from the engine and processed, it may
		/// take longer than the update interval.
		/// </remarks>
		public void Subscribe(Entity entity, UpdateEntityEventHandler handler, TimeSpan updateInterval)
		{
			bool newSubscription = false;
			Subscription subscription;
			// The first handler for an entity creates the subscription. Later handlers join it,
			// and Add reports true only if it was empty.
			if (subscriptions.ContainsKey(entity) == false)
			{
				subscription = new Subscription(entity, updateInterval, handler);
				subscriptions[entity] = subscription;
				newSubscription = true;
			}
			else
			{
				subscription = subscriptions[entity];
				newSubscription = subscription.Add(updateInterval, handler);
			}

			// The engine is asked only when the subscription starts. A second handler asking for a
			// shorter interval does not change the rate already requested.
			if (newSubscription == true)
			{
				TraceSink.TracePrint("Editor", "Subscription to {0}(#{1}) issued.", entity.Name, entity.ID);
				Subscribe(subscription);
			}
		}

		/// <summary>
		/// Remove a handler.
		/// This prevents calling of the handler at the next update event for this entity.
		/// </summary>
		/// <param name="entity">Entity the handler was subscribed for.</param>
		/// <param name="handler">Handler to remove from the entity's subscription.</param>
		/// <returns>
		/// <c>true</c> if the subscription entity was subscribed, <c>false</c> if it was not.
		/// </returns>
		public bool Unsubscribe(Entity entity, UpdateEntityEventHandler handler)
		{
			// Unsubscribing an unknown entity is not an error. It only logs a warning and returns
			// false.
			if (subscriptions.ContainsKey(entity) == false)
			{
				TraceSink.TraceWarning("Editor", "Unsubscribe: ignored - entity {0}({1}) was not subscribed.", entity.Name, entity.ID);
				return false;
			}

			Subscription subscription = subscriptions[entity];
			// Remove is true only when no handler is left, so the engine subscription and stored
			// values are dropped only then.
			if (subscription.Remove(handler))
			{
				if (Communication != null)
				{
					Communication.Unsubscribe(entity);
				}
				subscriptions.Remove(entity);
				RemoveLiveValues(entity);
			}
			return true;
		}

		/// <summary>
		/// Unsubscribe all active debug update subscriptions for all entities.
		/// </summary>
		public void UnsubscribeAll()
		{
			// The engine call is skipped when nothing is subscribed. Stored live values are not
			// cleared here.
			if (EnumerableUtil.IsEmpty(subscriptions) == false)
			{
				subscriptions.Clear();
				if (Communication != null)
				{
					Communication.UnsubscribeAll();
				}
			}
		}

		/// <summary>
		/// Resubscribes all entities to live debug updates.
		/// </summary>
		public void Resubscribe()
		{
			// Re-sending also replaces each entity's value store with an empty one. Without a
			// connection only the stores are reset.
			foreach (Subscription subscription in subscriptions.Values)
			{
				Subscribe(subscription);
			}
		}

		/// <summary>
		/// Set a live-value to an entity's property.
		/// </summary>
		/// <param name="entity">Entity whose property-value is being assigned.</param>
		/// <param name="propertyName">Name of property which is assigned live-value.</param>
		/// <param name="value">Value which is assigned.</param>
		public void SetPropertyLiveValue(Entity entity, string propertyName, object value)
		{
			// Only valid for subscribed entities. The store is created in Subscribe(Subscription)
			// and removed on unsubscribe or disconnect.
			G2Debug.Assert(propertiesLiveValues.ContainsKey(entity));
			propertiesLiveValues[entity][propertyName] = value;
		}

		/// <summary>
		/// Get value of an entity's property.
		/// </summary>
		/// <param name="entity">Entity whose property-value is requested.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Live value of the property, or <c>null</c>, if the live value is not available.</returns>
		public object GetPropertyLiveValue(Entity entity, string propertyName)
		{
			Dictionary<string, object> entityData;
			// Null means either that the entity is not subscribed or that no update has been
			// received for this property yet.
			if (propertiesLiveValues.TryGetValue(entity, out entityData) == false)
			{
				return null;
			}

			object value;
			return entityData.TryGetValue(propertyName, out value) ? value : null;
		}

		/// <summary>
		/// Reset live-value information for the entity.
		/// </summary>
		/// <param name="entity">Entity whose live values are removed.</param>
		public void RemoveLiveValues(Entity entity)
		{
			propertiesLiveValues.Remove(entity);
		}

		#endregion

		#region Helpers

		private void CloseCommunication()
		{
			if (Communication != null)
			{
				// The engine is told to unsubscribe only if something is subscribed. The local
				// subscriptions are kept so ConnectEngine can resubscribe them.
				if (!EnumerableUtil.IsEmpty(subscriptions))
				{
					Communication.UnsubscribeAll();
				}
				Communication.Dispose();
				Communication = null;
			}
		}

		private readonly Dictionary<Entity, Dictionary<string, object>> propertiesLiveValues =
			new Dictionary<Entity, Dictionary<string, object>>();

		#endregion

		#region EEID connection helpers

		private void Subscribe(Subscription subscription)
		{
			// A new store replaces any previous values, so stale values are not kept when
			// resubscribing.
			propertiesLiveValues[subscription.Entity] = new Dictionary<string, object>();

			if (Communication != null)
			{
				// Always asks for every property of the entity, at the shortest interval any
				// handler requested.
				Communication.Subscribe(subscription.Entity, subscription.PropertyNames.ToList(), subscription.UpdateInterval);
			}
		}

		#endregion

		#region Properties

		private LiveDebugCommunication Communication { get; set; }

		#endregion

		#region Helpers

		/// <summary>
		/// Update subscribers of an entity the engine or connection is disconnected.
		/// </summary>
		private void ClearSubscribersProperties()
		{
			foreach (Subscription subscription in subscriptions.Values)
			{
				RemoveLiveValues(subscription.Entity);
				// Handlers are invoked after the values are removed, so they read null from
				// GetPropertyLiveValue.
				subscription.InvokeHandlers();
			}
		}

		private void UpdateProperties(Subscription subscription, List<string> names, List<object> values)
		{
			// Reference paths are resolved relative to the entity's scene, so updates for entities
			// without a scene are skipped.
			if (subscription.Entity == null || subscription.Entity.Scene == null)
			{
				return;
			}

			// Names and values pair up by index, so a batch of mismatched length is rejected as a
			// whole.
			if (names.Count != values.Count)
			{
				TraceSink.TraceError("Editor", "Name and value data mismatch when updating #{0}", subscription.Entity.Name);
				return;
			}

			using (List<string>.Enumerator nameEnum = names.GetEnumerator())
			using (List<object>.Enumerator valueEnum = values.GetEnumerator())
			{
				int processed = 0;
				while (nameEnum.MoveNext())
				{
					// The counts were checked equal above, so the value enumerator stays in step
					// with the names.
					valueEnum.MoveNext();
					string propertyName = nameEnum.Current;

					if (StringUtil.IsNullOrWhiteSpace(propertyName) == false)
					{
						object value = valueEnum.Current;
						// Values are unwrapped in stages: serialized value, then engine reference,
						// then entity reference, then path text. Each step feeds the next, so the
						// order matters.
						if (value is SerializedValue)
						{
							value = (value as SerializedValue).Content;
						}

						if (value is ScopedER64)
						{
							var er = (ScopedER64)value;
							value = Communication.ScopedER64ToEntityReference(er);
						}

						if (value is EntityReference)
						{
							// A null reference or an empty path is shown as "[None]".
							string refPath = "[None]";
							var entityRef = value as EntityReference;
							if (!entityRef.IsNull)
							{
								string path = GlobalReferenceUtilities.GetReferencePath(entityRef, subscription.Entity.Scene);
								if (StringUtil.IsNullOrWhiteSpace(path) == false)
								{
									refPath = path;
								}
							}
							value = refPath;
						}

						if (value is uint)
						{
							// A uint is treated as an enum only if the property's declared type is
							// an enum. First throws if the entity has no property of this name.
							PropertyInfo info = subscription.Entity.PropertyInfos.First(x => x.Name == propertyName);
							DynamicType type = TypeInfoManager.GetDynamicType(info.DataTypeID);
							if (type is EnumType)
							{
								var enumType = type as EnumType;
								value = enumType.NameForValue((uint)value);
							}
						}

						SetPropertyLiveValue(subscription.Entity, propertyName, value);
						++processed;
					}
					else
					{
						TraceSink.TraceError("Editor", "Encountered unnamed property for entity '{0}'.", subscription.Entity.Name);
					}
				}

				// Handlers fire once per batch, and only if at least one named value was stored.
				if (processed > 0)
					subscription.InvokeHandlers();
			}
		}

		#endregion

		#region SubscriptionInfo

		/// <summary>
		/// Type of event handlers passed to subscription.
		/// </summary>
		/// <param name="entity">Entity whose observable properties were updated from the engine.</param>
		public delegate void UpdateEntityEventHandler(Entity entity);

		#endregion

		#region Members

		private readonly Dictionary<Entity, Subscription> subscriptions;

		#endregion
	}
	#endregion
}
