/*
 * Checks that a favourite parameter name that no engine reports still appears in the filtered
 * property grid, marked as unavailable. The name goes into the favourites list of the process-wide
 * parameter manager and is removed in finally, so other tests see the list unchanged. The view is
 * shown on a form and the filter text is typed. The loop then pumps messages until the filter
 * timer has rebuilt the grid.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Editor.View.RuntimeParameters;
using RENNOTIX.Tools.G2Utility;
using VisualHint.SmartPropertyGrid;
using SmartGrid = VisualHint.SmartPropertyGrid.PropertyGrid;

namespace Tests.RuntimeParametersView
{
	[TestFixture]
	public class RuntimeParametersViewTests
	{
		[Test]
		public void FilterListsFavoriteThatNoEngineReports()
		{
			List<string> favorites = Singleton<RuntimeParameterManager>.Instance.Favorites.ParameterNames;
			favorites.Add("Render_FogDensity");
			try
			{
				using (var form = new Form())
				{
					var view = new RENNOTIX.Editor.View.RuntimeParameters.RuntimeParametersView { Dock = DockStyle.Fill };
					form.Controls.Add(view);
					form.Show();
					var grid = (SmartGrid)view.Controls.Find("propGrid", true)[0];

					// Typing arms the filter timer; the list is rebuilt once it ticks.
					view.Controls.Find("varFilter", true)[0].Text = "fog";
					Stopwatch wait = Stopwatch.StartNew();
					// Waits up to 5 s. DoEvents lets the timer tick run on this thread; if the
					// grid never fills, the label assert below fails.
					while (grid.FirstProperty.Property == null && wait.ElapsedMilliseconds < 5000)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}

					var labels = new List<string>();
					var tags = new List<object>();
					for (PropertyEnumerator row = grid.FirstProperty; row.Property != null; row = row.MoveNext())
					{
						labels.Add(row.Property.Label);
						tags.Add(row.Property.Tag);
					}
					CollectionAssert.AreEqual(new[] { "[Favorites]", "Render_FogDensity[FAVORITE NOT AVAILABLE]" }, labels);
					// The row's tag holds the bare parameter name, without the label's suffix.
					Assert.AreEqual("Render_FogDensity", tags[1]);
					Assert.IsTrue(view.HandleShortcutKeyDown(Keys.Delete, 0, false));
				}
			}
			finally
			{
				favorites.Remove("Render_FogDensity");
			}
		}
	}
}
