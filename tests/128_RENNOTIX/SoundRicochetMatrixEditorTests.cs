using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Tests.ResourceLoading.Repository;

namespace Tests.ResourceLoading.SoundServices
{
	[TestFixture, Timeout(120000)]
	public class SoundRicochetMatrixEditorTests
	{
		/// <summary>
		/// A press on an empty cell and a release on another cell of the ricochet matrix moves
		/// nothing; the edit made next is undone on its own.
		/// </summary>
		[Test]
		public void DragFromAnEmptyCellLeavesTheNextEditUndoable()
		{
			AddEnum("EHM5SoundBulletType", "Pistol", "Rifle");
			AddEnum("EHM5SoundRicochetType", "Metal", "Wood");
			RepositoryEditor.Run(DragFromAnEmptyCell);
		}

		static void AddEnum(string name, params string[] items)
		{
			RepositoryEditor.AddType(new ResourceID("[modules:/hitman5.moduleinfo?" + name + ".class].pc_typeinfo"),
				new EnumType(name, items.ToList(), items.Select((item, i) => (uint)i).ToList(), items.ToList(), false));
		}

		static void DragFromAnEmptyCell()
		{
			Entity matrix = Entity.CreateEntity(new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundRicochetMatrix.class].entitytype"), new EntityType("ZHM5SoundRicochetMatrix"), "Ricochets");
			RepositoryEditor.Scene.AddChild(matrix);

			using (var form = new Form())
			{
				var editor = new SoundRicochetMatrixEditor { Dock = DockStyle.Fill };
				form.Controls.Add(editor);
				form.Show();
				editor.SetEntity(matrix);
				Control grid = editor.Controls.Find("soundRicochetMatrixControl", true).Single();
				var fields = BindingFlags.Instance | BindingFlags.NonPublic;
				int width = (int)grid.GetType().BaseType.BaseType.GetField("cellWidth", fields).GetValue(grid);
				int height = (int)grid.GetType().BaseType.BaseType.GetField("cellHeight", fields).GetValue(grid);
				Assert.Greater(width, 0, "the bullet and ricochet types are not loaded");

				// Press on the empty cell Pistol/Metal, release on Rifle/Metal.
				typeof(Control).GetMethod("OnMouseDown", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, width + 2, height + 2, 0) });
				typeof(Control).GetMethod("OnMouseUp", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2 * width + 2, height + 2, 0) });
				Assert.IsFalse(matrix.Children.Any());
			}

			CoreEntityCommands.RenameEntity(matrix, "Bullets");
			CommandManager.Undo();
			Assert.AreEqual("Ricochets", matrix.Name);
		}
	}
}
