/*
 * Checks how the situation view turns a drama situation's live debug properties into flags, a
 * state rank, a background colour, condition charm states and charm tooltips. Only the first test
 * goes through the shared LiveDebugManager. It subscribes, sets property strings, calls
 * UpdateLiveValues and reads the result, then unsubscribes in a finally block. The other tests set
 * the Values fields directly. They then call GetBackColor, GetStateAsInt, GetCharmIndexState and
 * CreateCharmTooltipText, which read only those fields.
 */
using NUnit.Framework;
using RENNOTIX.Editor.Addons.SituationView;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using Charms = RENNOTIX.Editor.Addons.SituationView.ZDramaSituationEntityUtils.RunTimeCharms;
using State = RENNOTIX.Editor.Addons.SituationView.ZDramaSituationEntityUtils.CharmIndexState;
using Values = RENNOTIX.Editor.Addons.SituationView.ZDramaSituationEntityUtils.SituationLiveValues;

namespace Tests.SituationView
{
	/// <summary>
	/// The live state of a drama situation as the situation view reads, ranks and explains it.
	/// </summary>
	[TestFixture]
	public class SituationLiveValuesTests
	{
		// Subscriptions are kept per handler target, so the handler must belong to an instance.
		private void Ignore(Entity entity)
		{
		}

		[Test]
		public void LiveValuesAreReadFromTheEngineStringsAndReportOnlyChanges()
		{
			// The manager is a process-wide instance, so anything this test subscribes must be
			// released before the next test runs.
			LiveDebugManager manager = LiveDebugManager.Instance;
			Entity situation = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZDramaSituationEntity.class].entitytype"), new EntityType("ZDramaSituationEntity"), "Situation");
			// The subscription comes before any live value is set and is removed in the finally
			// block, so the shared manager keeps nothing for this entity afterwards.
			manager.Subscribe(situation, Ignore);
			try
			{
				var values = new Values();
				// Nothing has been reported for the entity yet, so a fresh Values already matches
				// it and the update reports no change.
				Assert.IsFalse(values.UpdateLiveValues(situation));

				manager.SetPropertyLiveValue(situation, "m_bIsEnabled", true);
				manager.SetPropertyLiveValue(situation, "m_bIsStartCondValid", true);
				// The engine's enum string is expected to map to State.DISABLED.
				manager.SetPropertyLiveValue(situation, "m_eExclusionLayerState", "DEBUGELSTATE_BLOCKED");
				manager.SetPropertyLiveValue(situation, "m_rCurrentDrama", "Scene/Drama");
				// A layer name the view does not know is expected to read as layer 0.
				manager.SetPropertyLiveValue(situation, "m_eExclusionLayer", "EL_SOMETHING");

				Assert.IsTrue(values.UpdateLiveValues(situation));
				Assert.AreEqual(State.DISABLED, values.exclusionLayerState);
				Assert.IsTrue(values.isCurrentDramaSet);
				Assert.AreEqual(0, values.exclusionLayer);
				// Enabled, start condition valid and a current drama set, but not running, gives
				// the Waiting colour.
				Assert.AreEqual(ZDramaSituationEntityUtils.BackgroundColor_Waiting, values.GetBackColor());
				// Nothing changed since the last read, so UpdateLiveValues returns false; it
				// returns true only when a value differs.
				Assert.IsFalse(values.UpdateLiveValues(situation));

				manager.SetPropertyLiveValue(situation, "m_bIsRunning", true);
				// EL_AMBIENT is expected to read as layer 2, while the tooltip test below names
				// layer 1 EL_STORY.
				manager.SetPropertyLiveValue(situation, "m_eExclusionLayer", "EL_AMBIENT");
				Assert.IsTrue(values.UpdateLiveValues(situation));
				Assert.AreEqual(2, values.exclusionLayer);
				Assert.AreEqual(ZDramaSituationEntityUtils.BackgroundColor_Running, values.GetBackColor());
				// Running is the highest rank, 4, one above Waiting.
				Assert.AreEqual(4, values.GetStateAsInt());
			}
			finally
			{
				manager.Unsubscribe(situation, Ignore);
			}
		}

		[Test]
		public void StateRankAndColourFollowTheSameOrder()
		{
			// Terminated outranks every other flag, so a situation that is also running still
			// shows Done with rank 0.
			var values = new Values { isTerminated = true, isEnabled = true, isStartConditionValid = true, isRunning = true };
			Assert.AreEqual(ZDramaSituationEntityUtils.BackgroundColor_Done, values.GetBackColor());
			Assert.AreEqual(0, values.GetStateAsInt());

			values.isTerminated = false;
			values.isEnabled = false;
			Assert.AreEqual(ZDramaSituationEntityUtils.BackgroundColor_Disabled, values.GetBackColor());
			// The ranks run 0 Done, 1 disabled, 2 start condition failing, 3 Waiting, 4 Running,
			// and the colour follows the same order.
			Assert.AreEqual(1, values.GetStateAsInt());

			values.isEnabled = true;
			values.isStartConditionValid = false;
			Assert.AreEqual(ZDramaSituationEntityUtils.BackgroundColor_Disabled, values.GetBackColor());
			// A failing start condition shares the Disabled colour with a disabled situation but
			// ranks one higher.
			Assert.AreEqual(2, values.GetStateAsInt());

			// A current drama moves an enabled situation on even while its start conditions fail.
			values.isCurrentDramaSet = true;
			// With no running flag the current drama gives rank 3 and the Waiting colour.
			values.isRunning = false;
			Assert.AreEqual(ZDramaSituationEntityUtils.BackgroundColor_Waiting, values.GetBackColor());
			Assert.AreEqual(3, values.GetStateAsInt());
		}

		[Test]
		public void CharmsAreJudgedOnlyOnceTheEarlierOnesPass()
		{
			// The charms form a chain. Here the enable charm shows ENABLED while isEnabled is
			// false and isTerminated is true. The start charm fails, and the exclusion charm after
			// it stays UNDEFINED.
			var values = new Values { isTerminated = true, exclusionLayerState = State.DISABLED };
			Assert.AreEqual(State.ENABLED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.ENABLECONDITION, values));
			Assert.AreEqual(State.DISABLED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.STARTCONDITION, values));
			Assert.AreEqual(State.UNDEFINED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.EXCLUDEDLAYERCONDITION, values));

			values.isEnabled = true;
			values.isStartConditionValid = true;
			// Once enable and start pass, the exclusion charm takes exclusionLayerState directly,
			// and the role charm after it is still UNDEFINED.
			Assert.AreEqual(State.DISABLED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.EXCLUDEDLAYERCONDITION, values));
			Assert.AreEqual(State.UNDEFINED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.ROLECONDITION, values));

			// An UNDEFINED exclusion state does not block the chain, so the role charm is judged:
			// DISABLED until a current drama is set and running.
			values.exclusionLayerState = State.UNDEFINED;
			Assert.AreEqual(State.DISABLED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.ROLECONDITION, values));
			values.isCurrentDramaSet = true;
			values.isRunning = true;
			Assert.AreEqual(State.ENABLED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.ROLECONDITION, values));
			// An index past the last charm yields UNDEFINED and does not throw.
			Assert.AreEqual(State.UNDEFINED, ZDramaSituationEntityUtils.GetCharmIndexState((int)Charms.NUM_CHARMS, values));
		}

		[Test]
		public void CharmTooltipsNameTheLayerOrExplainWhyTheStateIsUnknown()
		{
			var values = new Values { isEnabled = true, isStartConditionValid = true, exclusionLayer = 1, exclusionLayerState = State.ENABLED };
			// An index outside the charms gives no tooltip. The three trailing arguments may be
			// null for the charms tested here.
			Assert.IsNull(ZDramaSituationEntityUtils.CreateCharmTooltipText(-1, values, null, null, null));
			Assert.AreEqual("Situation is not blocked by its EL_STORY Exclusion Layer.",
				ZDramaSituationEntityUtils.CreateCharmTooltipText((int)Charms.EXCLUDEDLAYERCONDITION, values, null, null, null));

			values.exclusionLayerState = State.DISABLED;
			// With the exclusion layer blocked, the role tooltip explains why casting is unknown
			// and gives no result.
			StringAssert.StartsWith("Role casting state cannot be determined",
				ZDramaSituationEntityUtils.CreateCharmTooltipText((int)Charms.ROLECONDITION, values, null, null, null));
		}
	}
}
