/*
 * Saves a graph document to a temporary gzip file, runs the viewer's entry point on it and reads
 * its two trees off the live window. The viewer runs on its own STA thread. An Idle handler,
 * removed on its first call, inspects the first open form, collects rows and closes the form so
 * Main can return. Results and any exception pass back through captured locals after Join.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Aga.Controls.Tree;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using Tests.EngineResourceGraphFile;

namespace Tests.ResourceGraphInfoViewer
{
	[TestFixture]
	public class ResourceGraphInfoViewerTests
	{
		static object Property(object item, string name)
		{
			return item.GetType().GetProperty(name).GetValue(item, null);
		}

		/// <summary>
		/// Runs the viewer's Main on a file on its own STA thread; once its window idles, the
		/// resource tree (roots, expanded) and the type list are read off it and the window closed.
		/// </summary>
		[Test]
		public void Main_ShowsTheRootsWithTheirReferencesAndTheTypeTotals()
		{
			string path = Path.Combine(Path.GetTempPath(), "viewer_" + Guid.NewGuid().ToString("N") + ".info.gz");
			ResourceInfoMap.Save(ResourceGraphFileTests.MakeDocument(), path);
			string[] resourceRows = null, typeRows = null;
			int typeColumnsWidth = 0, typeTreeWidth = 0;
			Exception failure = null;
			var thread = new Thread(() =>
			{
				try
				{
					EventHandler idle = null;
					idle = (sender, e) =>
					{
						Application.Idle -= idle;
						Form form = Application.OpenForms[0];
						// Each panel of the form's first control holds one tree; sorting by model
						// type name fixes which index is the resource tree and which the type
						// list.
						var trees = form.Controls[0].Controls.Cast<Control>().Select(panel => (TreeViewAdv)panel.Controls[0]).OrderBy(tree => tree.Model.GetType().Name).ToArray();
						trees[0].ExpandAll();
						// Only nodes with a Tag count; each row joins text, size and time with
						// bars.
						resourceRows = trees[0].AllNodes.Where(n => n.Tag != null).Select(n => string.Join("|", Property(n.Tag, "Text"), Property(n.Tag, "Size"), Property(n.Tag, "Time"))).ToArray();
						typeRows = trees[1].AllNodes.Where(n => n.Tag != null).Select(n => string.Join("|", Property(n.Tag, "Type"), Property(n.Tag, "Count"), Property(n.Tag, "Size"), Property(n.Tag, "Failed"))).OrderBy(row => row).ToArray();
						typeColumnsWidth = trees[1].Columns.Sum(column => column.Width);
						typeTreeWidth = trees[1].ClientSize.Width;
						form.Close();
					};
					Application.Idle += idle;
					Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "ResourceGraphInfoViewer.exe")).EntryPoint.Invoke(null, new object[] { new[] { path } });
				}
				catch (Exception x)
				{
					failure = x;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// Bounds the wait at 60 seconds so a window that never idles fails the test instead of
			// hanging it.
			Assert.IsTrue(thread.Join(60000));
			File.Delete(path);
			Assert.IsNull(failure, "{0}", failure);

			CollectionAssert.AreEqual(new[]
			{
				ResourceGraphFileTests.Scene + "|2K|1.50s",
				"assembly:/textures/wall.texture|1000|1.50s".Replace("assembly:/textures/wall.texture", ResourceGraphFileTests.Wall),
				"assembly:/textures/roof.texture|500|1.50s".Replace("assembly:/textures/roof.texture", ResourceGraphFileTests.Roof),
			}, resourceRows);
			CollectionAssert.AreEqual(new[] { "pc_entitytemplate|1|2K|0", "pc_tex|2|1K|0" }, typeRows);
			Assert.LessOrEqual(typeColumnsWidth, typeTreeWidth, "the totals pane shows all its columns");
		}
	}
}
