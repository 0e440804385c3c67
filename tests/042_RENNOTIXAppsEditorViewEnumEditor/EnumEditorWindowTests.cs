/*
 * Drives EnumEditorWindow through its child controls: it creates a new enum, adds and renames two
 * labels, moves one up and deprecates it. It then checks the list view and the window's private
 * currentInstance.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.View.EnumEditor;
using RENNOTIX.Tools.TypeSystem;

namespace Tests.EnumEditor
{
	[TestFixture]
	public class EnumEditorWindowTests
	{
		/// <summary>
		/// Searches nested controls by name; the result is null when nothing matches or the match
		/// is not a T.
		/// </summary>
		static T Find<T>(Control parent, string name) where T : class
		{
			return parent.Controls.Find(name, true).FirstOrDefault() as T;
		}

		[Test]
		public void NewEnum_LabelsAreAddedRenamedReorderedAndDeprecated()
		{
			using (var window = new EnumEditorWindow())
			{
				var form = new Form();
				form.Controls.Add(window);
				// Showing the form makes the controls visible, and Button.PerformClick raises no
				// click on a control that cannot be selected.
				form.Show();
				((ToolStrip)Find<ToolStrip>(window, "toolstripActions")).Items["tsbNew"].PerformClick();
				var list = Find<ListView>(window, "listviewItems");
				var add = Find<Button>(window, "buttonAddLabel");
				// OnAfterLabelEdit is protected, so it is called by reflection to finish an
				// in-place rename. The item text is then set directly, since raising the event
				// does not change the item.
				var rename = typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance);
				foreach (var name in new[] { "Walk", "Run" })
				{
					add.PerformClick();
					var args = new LabelEditEventArgs(list.Items.Count - 1, name);
					rename.Invoke(list, new object[] { args });
					Assert.IsFalse(args.CancelEdit);
					list.Items[list.Items.Count - 1].Text = name;
				}

				list.Items[1].Selected = true;
				Find<Button>(window, "buttonUp").PerformClick();
				// Reordering changes only the display order: the values stay as each label got
				// them when added, Walk 0 and Run 1.
				CollectionAssert.AreEqual(new[] { "Run", "Walk" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
				var enumType = (EnumType)typeof(EnumEditorWindow).GetField("currentInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
				Assert.AreEqual(0u, enumType.ValueForName("Walk"));
				Assert.AreEqual(1u, enumType.ValueForName("Run"));

				var deprecate = Find<Button>(window, "buttonDeprecate");
				// Run is still the selected item, now at index 0, so it is the one grayed out, and
				// the button switches to Reactivate.
				deprecate.PerformClick();
				Assert.AreEqual(Color.Gray, list.Items[0].ForeColor);
				Assert.AreEqual("Reactivate", deprecate.Text);
				form.Dispose();
			}
		}
	}
}
