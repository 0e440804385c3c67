/*
 * Drives the tree search panel and the multi-icon node control through Windows Forms. A flat
 * in-memory model lists three root items and reports each match as its own callback batch. It
 * records every pattern it receives, so the tests can see what text the panel passed down and how
 * many searches ran. The search test finds the panel's combo box and status label by control name,
 * types a padded filter, and checks the status text and the selected node. The icon test measures
 * node sizes directly, without a form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Aga.Controls.Tree;
using NUnit.Framework;
using RENNOTIX.Editor.TreeViewExt;

namespace Tests.TreeViewExt
{
	[TestFixture]
	public class TreeViewExtendTests
	{
		/// <summary>
		/// ToString returns Name, which FlatModel uses for both the node text and the "/"-prefixed
		/// node string.
		/// </summary>
		public sealed class Item
		{
			public string Name { get; set; }
			public IEnumerable<Image> Icons { get; set; }
			public override string ToString() { return Name; }
		}

		/// <summary>A flat searchable model: every item is a root leaf, one result batch per hit.</summary>
		sealed class FlatModel : ISearchTreeModel
		{
			public readonly List<Item> Items = new List<Item>();
			/// <summary>
			/// Every pattern passed to Search, in call order; the tests count it to tell whether a
			/// search ran.
			/// </summary>
			public readonly List<string> Patterns = new List<string>();

			public IEnumerable GetChildren(TreePath treePath) { return treePath.IsEmpty() ? Items : new List<Item>(); }
			public bool IsLeaf(TreePath treePath) { return true; }
			/// <summary>
			/// The model never changes, so these events have empty accessors and any handler is
			/// dropped.
			/// </summary>
			public event EventHandler<TreeModelEventArgs> NodesChanged { add { } remove { } }
			public event EventHandler<TreeModelEventArgs> NodesInserted { add { } remove { } }
			public event EventHandler<TreeModelEventArgs> NodesRemoved { add { } remove { } }
			public event EventHandler<TreePathEventArgs> StructureChanged { add { } remove { } }

			public Task Search(string searchPattern, SearchCallback callback)
			{
				Patterns.Add(searchPattern);
				// Only the item name is lowercased, so a match relies on the caller passing a
				// lowercase pattern: "alpha" matches Alpha and Alphabet but not Beta.
				foreach (Item item in Items.Where(i => i.Name.ToLowerInvariant().Contains(searchPattern)))
				{
					bool cancel;
					// Each hit goes out as a one-path batch; if the callback sets cancel, the
					// remaining hits are not reported.
					callback(searchPattern, new[] { new TreePath(item) }, out cancel);
					if (cancel)
						break;
				}
				// The whole search runs inside this call, and the returned task is already
				// complete.
				return Task.FromResult(0);
			}

			public string GetNodeText(TreePath path) { return path.LastNode.ToString(); }
			public string GetNodeString(TreePath path) { return "/" + path.LastNode; }
			public int GetCustomSortValue(TreePath path) { return 0; }
		}

		static FlatModel NewModel()
		{
			var model = new FlatModel();
			foreach (var name in new[] { "Alpha", "Beta", "Alphabet" })
				model.Items.Add(new Item { Name = name });
			return model;
		}

		static T Find<T>(Control parent, string name) where T : class
		{
			// Searches nested controls too; returns null when no control has that name or it is
			// not a T.
			return parent.Controls.Find(name, true).FirstOrDefault() as T;
		}

		[Test]
		public void Search_TrimsAndLowerCasesThePattern_ListsHitsAndSelectsTheFirst()
		{
			var model = NewModel();
			using (var form = new Form())
			{
				var tree = new TreeViewAdv { Name = "tree", Model = model };
				form.Controls.Add(tree);
				var extend = new TreeViewExtend(null) { AutoSelectFirstSearchResult = true };
				extend.SetTreeview(tree, model);
				form.Show();

				// The padded upper-case text must reach the model trimmed and lowercased, as
				// "alpha".
				Find<MenuStrip>(extend, "menuStrip").Items.OfType<ToolStripComboBox>().Single().Text = "  ALPHA ";
				extend.UpdateSearch();

				CollectionAssert.AreEqual(new[] { "alpha" }, model.Patterns);
				// Two hits: Alpha and Alphabet.
				Assert.AreEqual("Done. 2 item(s) found", Find<Label>(extend, "progressInfo").Text);
				// With AutoSelectFirstSearchResult set, the first hit (Alpha) becomes the selected
				// node.
				Assert.AreSame(model.Items[0], tree.SelectedNode.Tag);

				extend.ClearFilter();
				Assert.AreEqual("No filter", Find<Label>(extend, "progressInfo").Text);
				// Clearing the filter leaves Patterns at one entry, so the model's Search was not
				// called again.
				Assert.AreEqual(1, model.Patterns.Count, "an empty filter runs no search");
			}
		}

		[Test]
		public void NodeMultiIcon_MeasuresItsIconsPlusSpacingOnlyWhenItHasIcons()
		{
			var model = NewModel();
			model.Items[0].Icons = new Image[] { new Bitmap(16, 16), new Bitmap(20, 8) };
			model.Items[1].Icons = new Image[0];
			using (var tree = new TreeViewAdv { Model = model })
			{
				var control = new NodeMultiIcon { DataPropertyName = "Icons" };
				// Width 40 is the icon widths 16 + 20 = 36 plus 4 of spacing; height 16 is the
				// taller icon.
				Assert.AreEqual(new Size(40, 16), control.MeasureSize(tree.FindNodeByTag(model.Items[0]), new DrawContext()));
				// An empty icon list measures Size.Empty, with no spacing added.
				Assert.AreEqual(Size.Empty, control.MeasureSize(tree.FindNodeByTag(model.Items[1]), new DrawContext()));
			}
		}
	}
}
