/*
 * Checks the live-value store of the live-debug singleton. Values set for an entity are kept while
 * at least one handler is subscribed for it and are dropped when the last one unsubscribes.
 * Disconnecting the engine clears the values and then calls each handler. Each test unsubscribes
 * what it subscribed, because the singleton is shared between tests.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace Tests.LiveDebug
{
	/// <summary>
	/// The live-value store of LiveDebugManager while no engine is connected.
	/// </summary>
	[TestFixture]
	public class LiveDebugManagerTests
	{
		private sealed class Listener
		{
			public readonly List<object> Seen = new List<object>();

			public void OnUpdate(Entity entity)
			{
				// Records the enabled value as it reads at the moment of each update, which shows
				// whether the store was cleared before the call.
				Seen.Add(LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bEnabled"));
			}
		}

		private static Entity CreateTrigger()
		{
			return Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZTrigger.class].entitytype"), new EntityType("ZTrigger"), "Trigger");
		}

		[Test]
		public void HandlersOfAnEntityShareItsValuesUntilTheLastOneLeaves()
		{
			LiveDebugManager manager = LiveDebugManager.Instance;
			Entity trigger = CreateTrigger();
			var first = new Listener();
			var second = new Listener();

			manager.Subscribe(trigger, first.OnUpdate);
			// The second subscription passes an interval, yet it shares the values set for the
			// first handler.
			manager.Subscribe(trigger, second.OnUpdate, TimeSpan.FromSeconds(1));
			manager.SetPropertyLiveValue(trigger, "m_bEnabled", true);

			Assert.AreEqual(true, manager.GetPropertyLiveValue(trigger, "m_bEnabled"));
			Assert.IsNull(manager.GetPropertyLiveValue(trigger, "m_nInterval"));
			Assert.IsTrue(manager.Unsubscribe(trigger, first.OnUpdate));
			Assert.AreEqual(true, manager.GetPropertyLiveValue(trigger, "m_bEnabled"));
			Assert.IsTrue(manager.Unsubscribe(trigger, second.OnUpdate));
			Assert.IsNull(manager.GetPropertyLiveValue(trigger, "m_bEnabled"));
			// A second unsubscribe of the same handler returns false because it is no longer
			// registered.
			Assert.IsFalse(manager.Unsubscribe(trigger, second.OnUpdate));
		}

		private static void OnStaticUpdate(Entity entity)
		{
		}

		[Test]
		public void AStaticHandlerSubscribesAndUnsubscribes()
		{
			LiveDebugManager manager = LiveDebugManager.Instance;
			Entity trigger = CreateTrigger();

			manager.Subscribe(trigger, OnStaticUpdate);
			manager.SetPropertyLiveValue(trigger, "m_bEnabled", true);

			Assert.AreEqual(true, manager.GetPropertyLiveValue(trigger, "m_bEnabled"));
			// Two delegates for the same static method compare equal, so unsubscribing with a new
			// method-group delegate finds the subscription and returns true.
			Assert.IsTrue(manager.Unsubscribe(trigger, OnStaticUpdate));
			Assert.IsNull(manager.GetPropertyLiveValue(trigger, "m_bEnabled"));
		}

		[Test]
		public void DisconnectingTheEngineClearsTheValuesBeforeTellingTheHandlers()
		{
			LiveDebugManager manager = LiveDebugManager.Instance;
			Entity trigger = CreateTrigger();
			var listener = new Listener();
			manager.Subscribe(trigger, listener.OnUpdate);
			try
			{
				manager.SetPropertyLiveValue(trigger, "m_bEnabled", true);

				manager.DisconnectEngine();

				// The single null shows the handler ran once and read the value after it had been
				// cleared.
				CollectionAssert.AreEqual(new object[] { null }, listener.Seen);
			}
			finally
			{
				manager.Unsubscribe(trigger, listener.OnUpdate);
			}
		}
	}
}
