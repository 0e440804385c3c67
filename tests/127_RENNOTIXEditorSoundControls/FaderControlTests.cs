/*
 * Drives a FaderControl on a shown form by key presses, by code and by its reset menu item,
 * counting the attenuation change events it raises.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.SoundControls;

namespace Tests.SoundControls
{
	[TestFixture]
	public class FaderControlTests
	{
		class Fader : FaderControl
		{
			/// <summary>
			/// Exposes the protected key-up handler, where the fader takes its key steps.
			/// </summary>
			public void Key(Keys keys) { OnKeyUp(new KeyEventArgs(keys)); }
		}

		[Test]
		public void Fader_StepsByKeyAndResetsToTheReferenceLevel()
		{
			using (var form = new Form())
			using (var fader = new Fader { Height = 200 })
			{
				form.Controls.Add(fader);
				form.Show();
				var changes = new List<double>();
				fader.CurrentAttenuationChanged += (s, e) => changes.Add(e.NewAttenuation);
				Assert.AreEqual(-6, fader.CurrentAttenuation);

				fader.Key(Keys.Up | Keys.Control);
				fader.Key(Keys.Down);
				// From -6, Ctrl+Up then Down leave -5.1.
				Assert.AreEqual(-5.1, fader.CurrentAttenuation, 1e-9);

				fader.CurrentAttenuation = -20;
				fader.ChangeAttenuation(-20.005, true);
				Assert.AreEqual(2, changes.Count, "setting from code and changes under 0.01 dB raise nothing");

				var reset = fader.ContextMenuStrip.Items[0];
				Assert.AreEqual("Reset to -6 dB", reset.Text);
				reset.PerformClick();
				Assert.AreEqual(-6, fader.CurrentAttenuation);
				// The two key presses raised the first two events; the reset raises the third,
				// with -6.
				Assert.AreEqual(-6, changes[2]);
			}
		}
	}
}
