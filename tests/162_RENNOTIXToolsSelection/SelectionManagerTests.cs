using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Selection;

namespace Tests.Selection
{
	[TestFixture]
	public class SelectionManagerTests
	{
		// Each test selects its own item type, so the shared manager's earlier state does not matter.
		class Node { }
		class Brick { }
		class Pin { }
		class Entity { }

		class View : IHasViewSelection, IHasNonDefaultSelectionContext
		{
			public string SelectionContextName { get; set; }
			public IEnumerable<T> GetSelection<T>() { return new[] { "in view" }.OfType<T>(); }
		}

		static SelectionManager Manager { get { return SelectionManager.Instance; } }

		[TearDown]
		public void TearDown()
		{
			Manager.SetActiveSelectionContextToDefault();
		}

		[Test]
		public void NamedContextBecomesActiveAndRaisesEvents()
		{
			var main = new Node();
			var mainChanges = new List<Type>();
			SelectionChangedHandler onMain = types => mainChanges.AddRange(types);
			Manager.MainSelectionChanged += onMain;
			Manager.SetMainSelection(new[] { main });
			Manager.MainSelectionChanged -= onMain;
			CollectionAssert.AreEqual(new[] { typeof(Node) }, mainChanges);
			CollectionAssert.AreEqual(new[] { main }, Manager.GetActiveSelection<Node>());

			var events = new List<string>();
			ActiveSelectionContextChangedHandler onContext = () => events.Add("context");
			ActiveSelectionChangedHandler onActive = types => events.Add("selection " + string.Join(",", types.Select(t => t.Name)));
			Manager.ActiveSelectionContextChanged += onContext;
			Manager.ActiveSelectionChanged += onActive;
			try
			{
				var graph = Manager.AddSelectionContext("Graph");
				var inGraph = new Node();
				graph.SetSelection(new[] { inGraph });
				Manager.SetActiveSelectionContext("Graph");

				CollectionAssert.AreEqual(new[] { inGraph }, Manager.GetActiveSelection<Node>());
				CollectionAssert.AreEqual(new[] { inGraph }, Manager.GetSelection<Node>(SelectionManager.ACTIVE_CONTEXT_NAME));
				CollectionAssert.AreEqual(new[] { main }, Manager.GetMainSelection<Node>());
				Assert.AreEqual("context", events[0]);
				StringAssert.Contains("Node", events[1]);

				events.Clear();
				Manager.SetMainSelection(new[] { new Node() });
				CollectionAssert.IsEmpty(events, "main context is no longer the active one");
			}
			finally
			{
				Manager.ActiveSelectionContextChanged -= onContext;
				Manager.ActiveSelectionChanged -= onActive;
				Manager.SetActiveSelectionContextToDefault();
				Manager.RemoveSelectionContextByName("Graph");
			}
		}

		[Test]
		public void AddToSelectionSkipsItemsAlreadySelected()
		{
			var a = new Brick();
			var b = new Brick();
			Manager.SetMainSelection(new[] { a });
			Manager.AddToMainSelection(new[] { a, b });
			CollectionAssert.AreEqual(new[] { a, b }, Manager.GetMainSelection<Brick>());

			Manager.ClearMainSelection<Brick>();
			CollectionAssert.IsEmpty(Manager.GetMainSelection<Brick>());
		}

		[Test]
		public void RemoveRangeCanBeUndoneAndRedone()
		{
			var a = new Pin();
			var b = new Pin();
			var c = new Pin();
			Manager.SetMainSelection(new[] { a, b, c });

			var restore = Manager.RemoveRange(new[] { b, c });
			CollectionAssert.AreEqual(new[] { a }, Manager.GetMainSelection<Pin>());

			restore.Select();
			CollectionAssert.AreEquivalent(new[] { a, b, c }, Manager.GetMainSelection<Pin>());

			restore.Deselect();
			CollectionAssert.AreEquivalent(new[] { a }, Manager.GetMainSelection<Pin>());
		}

		[Test]
		public void ActiveContextAndViewComeFromTheSourceInterfaces()
		{
			Manager.AddSelectionContext("Scene").SetSelection(new[] { new Entity() });
			try
			{
				Manager.SetActiveSelectionContextFromInterfaces(new View { SelectionContextName = "Scene" });
				Assert.AreSame(Manager.GetSelectionContext("Scene"), Manager.GetActiveSelectionContext());
				CollectionAssert.AreEqual(new[] { "in view" }, Manager.GetActiveViewSelection<string>());

				Manager.SetActiveSelectionContextFromInterfaces(new object());
				Assert.AreSame(Manager.GetMainSelectionContext(), Manager.GetActiveSelectionContext());
				CollectionAssert.IsEmpty(Manager.GetActiveViewSelection<string>());
			}
			finally
			{
				Manager.SetActiveSelectionContextToDefault();
				Manager.RemoveSelectionContextByName("Scene");
			}
		}

		[Test]
		public void GoToSelectionRaisesItsEvent()
		{
			int requests = 0;
			GoToSelectionRequestedHandler onGoTo = () => requests++;
			var context = Manager.GetMainSelectionContext();
			context.GoToSelectionRequested += onGoTo;
			context.GoToSelection();
			context.GoToSelectionRequested -= onGoTo;
			Assert.AreEqual(1, requests);
		}
	}
}
