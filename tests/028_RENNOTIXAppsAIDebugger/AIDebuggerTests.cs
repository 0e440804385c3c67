using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.View.AIDebugger;

namespace Tests.AIDebuggerApp
{
	[TestFixture]
	public class AIDebuggerTests
	{
		/// <summary>
		/// Runs the program's Main; once its window idles, the game's remote calls for a situation
		/// and a failing behaviour block are made on the form as the connection would make them,
		/// and on the next idle the recorded tracks are read and the window closed.
		/// </summary>
		[Test]
		public void Main_OpensTheWindowAndRecordsTheGamesTrackCalls()
		{
			// The program sets up its crash handler for a user at the screen (its asserts open a
			// message box): it runs in a domain of its own, so later tests keep theirs.
			var domain = AppDomain.CreateDomain("aidebugger", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.DoCallBack(RunMainAndRecord);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		static void RunMainAndRecord()
		{
			var actor = new ER64(7, "Sniper");
			string title = null, menu = null, situation = null;
			EventTrackItem item = null;
			Exception failure = null;
			EventSequence.InstanceCharacters.Reset();
			var thread = new Thread(() =>
			{
				try
				{
					int step = 0;
					EventHandler idle = null;
					idle = (sender, e) =>
					{
						Form form = Application.OpenForms[0];
						Func<string, object[], object> call = (name, args) =>
							form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
						if (step++ == 0)
						{
							title = form.Text;
							menu = string.Join("|", form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).Select(i => i.Text + ":" + i.Enabled));
							call("OnTrackGroupBegin", new object[] { "Ambush" });
							call("OnTrackBeginBlock", new object[] { actor, "Aim", "Behavior", 2000000L, ER64.Null });
							call("OnTrackFailBlock", new object[] { actor, "Behavior", 2500000L });
							return;
						}
						Application.Idle -= idle;
						situation = EventSequence.InstanceSituations.SubNodes.Last().Name;
						var group = EventSequence.InstanceCharacters.GetCurrentActorTrack(actor, false);
						item = (EventTrackItem)group.GetSubTrack("Behavior").Items.Single();
						form.Close();
					};
					Application.Idle += idle;
					Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AIDebugger.exe")).EntryPoint.Invoke(null, new object[0]);
				}
				catch (Exception x)
				{
					failure = x;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.IsTrue(thread.Join(60000));
			Assert.IsNull(failure, "{0}", failure);

			Assert.AreEqual("AI Debugger", title);
			Assert.AreEqual("Connect...:True|Disconnect:False", menu);
			Assert.AreEqual("Ambush", situation);
			Assert.AreEqual("Aim", item.DisplayText);
			Assert.AreEqual(2.0, item.Start, 1e-9);
			Assert.AreEqual(0.5, item.Length, 1e-9);
			Assert.IsTrue(item.ErrorItem);
			StringAssert.Contains("Name: Aim", item.Log);
		}
	}
}
