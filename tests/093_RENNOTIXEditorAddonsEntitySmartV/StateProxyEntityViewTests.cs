using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.Addons.EntitySmartView;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.EntitySmartView
{
	[TestFixture]
	public class StateProxyEntityViewTests
	{
		static Entity Add(Scene scene, string typeName, string name)
		{
			var type = new EntityType(typeName);
			type.SupportedTypes.Add(typeName);
			Entity entity = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?" + typeName + ".class].entitytype"), type, name);
			scene.AddChild(entity);
			return entity;
		}

		/// <summary>
		/// A controller whose state list still refers to a state removed from the scene: picking it
		/// sets the first of its states that is there, the view lists the states that are there,
		/// and picking one after the removed entry sets it.
		/// </summary>
		[Test]
		public void PickingAControllerAndAStateSkipsAStateRemovedFromTheScene()
		{
			Scene scene = Scene.CreateScene();
			Entity door = Add(scene, "ZStateControllerEntity", "Door");
			Entity lift = Add(scene, "ZStateControllerEntity", "Lift");
			Entity removed = Add(scene, "ZStateEntity", "Ajar");
			Entity open = Add(scene, "ZStateEntity", "Open");
			Entity closed = Add(scene, "ZStateEntity", "Closed");
			Entity up = Add(scene, "ZStateEntity", "Up");
			door.EntityData.SetPropertyValue("m_States", new List<EntityReference> { new EntityReference(removed.ID), new EntityReference(open.ID), new EntityReference(closed.ID) });
			lift.EntityData.SetPropertyValue("m_States", new List<EntityReference> { new EntityReference(up.ID) });
			scene.RemoveChild(removed);
			Entity proxy = Add(scene, "ZStateProxyEntity", "LiftState");
			proxy.EntityData.SetPropertyValue("m_rState", new EntityReference(up.ID));

			using (var form = new Form())
			{
				var view = new StateProxyEntityView { Dock = DockStyle.Fill };
				form.Controls.Add(view);
				form.Show();
				Assert.IsTrue(view.SetupView(scene, proxy));
				var controllers = (ComboBox)view.Controls.Find("controllerComboBox", true).Single();
				CollectionAssert.AreEqual(new[] { "[None]", "Door", "Lift" }, controllers.Items.Cast<string>().ToList());

				// The user picks "Door" in the controller list.
				controllers.SelectedIndex = 1;
				typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(controllers, new object[] { EventArgs.Empty });
				Assert.AreSame(open, StateProxyEntityView.GetTargetState(scene, proxy));

				var states = (ComboBox)view.Controls.Find("stateComboBox", true).Single();
				CollectionAssert.AreEqual(new[] { "Open", "Closed" }, states.Items.Cast<string>().ToList());

				// The user picks "Closed" in the state list.
				states.SelectedIndex = 1;
				typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(states, new object[] { EventArgs.Empty });
				Assert.AreSame(closed, StateProxyEntityView.GetTargetState(scene, proxy));
			}
		}
	}
}
