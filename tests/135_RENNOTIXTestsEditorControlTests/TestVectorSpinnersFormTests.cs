/*
 * Shows the control test form and checks its one numeric spinner and one vector spinner. The
 * spinner's preset value sits clamped at its upper limit with four decimal places. A vector
 * component keeps a five-decimal value.
 */
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tests.Editor.ControlTests;
using RENNOTIX.ToolsBase.Controls;

namespace Tests.EditorControlTests
{
	[TestFixture]
	public class TestVectorSpinnersFormTests
	{
		[Test]
		public void FormShowsTheSpinnersWithTheSpinnerClampedToItsRange()
		{
			using (var form = new TestVectorSpinnersForm())
			{
				form.Show();
				// Pumps pending messages so the form finishes loading before values are read.
				Application.DoEvents();
				var spinner = form.Controls.OfType<NumericSpinner>().Single();
				var vector = form.Controls.OfType<VectorSpinners>().Single();
				Assert.AreEqual(100m, spinner.Value, "1234.568 is clamped to the range 0..100");
				Assert.AreEqual(4, spinner.DecimalPlaces);

				vector.SetValue(0, 1.23456m);
				// The vector component returns 1.23456 unchanged.
				Assert.AreEqual(1.23456m, vector.GetValue(0));
				// Repaints with the new value; passes if painting throws nothing.
				form.Refresh();
			}
		}
	}
}
