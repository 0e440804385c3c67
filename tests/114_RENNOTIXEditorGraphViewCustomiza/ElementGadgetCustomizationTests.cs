/*
 * Checks that the gadget customization for ZContractGameChangerCondition colours the node header
 * from the live debug value of m_bActive and not m_bValue. It also checks that after Dispose the
 * m_bActive live value on the shared LiveDebugManager reads null. The header is read after each
 * live value is set and UpdateEntityEventHandler is called. Dispose runs in finally, so it runs
 * even when an assertion fails.
 */
using System.Drawing;
using NUnit.Framework;
using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace Tests.GraphViewCustomization
{
	[TestFixture]
	public class ElementGadgetCustomizationTests
	{
		[Test]
		public void ConditionNodeHeaderFollowsTheLiveStateOfItsOwnProperty()
		{
			Scene scene = Scene.CreateScene();
			Entity condition = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZContractGameChangerCondition.class].entitytype"),
				new EntityType("ZContractGameChangerCondition"), "GameChanger");
			scene.AddChild(condition);
			var data = new ElementGadgetCustomizationData(null, null, condition, null);
			ElementGadgetCustomizationFactory factory = ElementGadgetCustomizationFactory.Instance;

			Assert.IsNull(factory.GetCustomization("ZUnknownEntity", data));
			// The cast fails if the factory returns any other customization class for this type
			// name.
			var customization = (ElementCustomization_SingleBoolStateVisualizer)factory.GetCustomization("ZContractGameChangerCondition", data);
			try
			{
				// The colour before any live value is set is the baseline for both later
				// assertions.
				Color? inactive = customization.HeaderBackgroundColor;

				// This condition shows m_bActive, not the m_bValue of the other conditions.
				LiveDebugManager.Instance.SetPropertyLiveValue(condition, "m_bValue", true);
				customization.UpdateEntityEventHandler(condition);
				Assert.AreEqual(inactive, customization.HeaderBackgroundColor);

				LiveDebugManager.Instance.SetPropertyLiveValue(condition, "m_bActive", true);
				customization.UpdateEntityEventHandler(condition);
				Assert.AreNotEqual(inactive, customization.HeaderBackgroundColor);
			}
			finally
			{
				customization.Dispose();
			}
			// Checked after the finally block, so it tests that disposing the customization
			// removed the m_bActive value set above.
			Assert.IsNull(LiveDebugManager.Instance.GetPropertyLiveValue(condition, "m_bActive"));
		}
	}
}
