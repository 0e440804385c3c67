using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Tests.ResourceLoading.Repository;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;

namespace Tests.ResourceLoading.SoundServices
{
	[TestFixture, Timeout(120000)]
	public class SoundRicochetMatrixEditorTests
	{
		static readonly ResourceID ResourceIDType = new ResourceID("[modules:/base.moduleinfo?ZResourceID.class].pc_typeinfo");
		static readonly ResourceID FloatListType = new ResourceID("[modules:/base.moduleinfo?TArray<float32>.class].pc_typeinfo");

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

		/// <summary>
		/// Shows the matrix in the ricochet matrix editor on the form; returns its grid and the
		/// size of a cell.
		/// </summary>
		static Control ShowMatrixGrid(Form form, Entity matrix, out int width, out int height)
		{
			var editor = new SoundRicochetMatrixEditor { Dock = DockStyle.Fill };
			form.Controls.Add(editor);
			form.Show();
			editor.SetEntity(matrix);
			Control grid = editor.Controls.Find("soundRicochetMatrixControl", true).Single();
			var fields = BindingFlags.Instance | BindingFlags.NonPublic;
			width = (int)grid.GetType().BaseType.BaseType.GetField("cellWidth", fields).GetValue(grid);
			height = (int)grid.GetType().BaseType.BaseType.GetField("cellHeight", fields).GetValue(grid);
			return grid;
		}

		static void DragFromAnEmptyCell()
		{
			Entity matrix = Entity.CreateEntity(new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundRicochetMatrix.class].entitytype"), new EntityType("ZHM5SoundRicochetMatrix"), "Ricochets");
			RepositoryEditor.Scene.AddChild(matrix);

			using (var form = new Form())
			{
				int width, height;
				Control grid = ShowMatrixGrid(form, matrix, out width, out height);
				var fields = BindingFlags.Instance | BindingFlags.NonPublic;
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

		/// <summary>
		/// Moving the mouse from a cell with a wavebank to one whose wavebank reference has no
		/// source (a cell the grid does not draw) hides the first cell's tooltip; it threw
		/// NullReferenceException.
		/// </summary>
		[Test]
		public void HoveringACellWhoseWavebankHasNoSourceAfterAWavebankCellHidesTheTooltip()
		{
			AddEnum("EHM5SoundBulletType", "Pistol", "Rifle");
			AddEnum("EHM5SoundRicochetType", "Metal", "Wood");
			RepositoryEditor.AddType(ResourceIDType, new BuiltinType("ZResourceID", "ZResourceID"));
			RepositoryEditor.Run(HoverCells);
		}

		static void HoverCells()
		{
			Entity matrix = Entity.CreateEntity(new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundRicochetMatrix.class].entitytype"), new EntityType("ZHM5SoundRicochetMatrix"), "Ricochets");
			RepositoryEditor.Scene.AddChild(matrix);
			var cellType = new EntityType("ZHM5SoundRicochetMatrixCell");
			cellType.PropertyInfos.Add(new PropertyInfo("m_WaveBankResourceID", ResourceIDType, new Dictionary<string, string>()));
			cellType.PropertyInfos.Add(new PropertyInfo("m_eBulletType", new ResourceID("[modules:/hitman5.moduleinfo?EHM5SoundBulletType.class].pc_typeinfo"), new Dictionary<string, string>()));
			cellType.PropertyInfos.Add(new PropertyInfo("m_eRicochetType", new ResourceID("[modules:/hitman5.moduleinfo?EHM5SoundRicochetType.class].pc_typeinfo"), new Dictionary<string, string>()));
			// Pistol/Metal holds a bank as a dropped one is kept; Rifle/Metal a bank without a source.
			foreach (var bank in new[] { new[] { "Pistol", "[assembly:/sound/shots.wavebank].wavebank" }, new[] { "Rifle", "assembly:/sound/shots.wavebank" } })
			{
				Entity cell = Entity.CreateEntity(new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundRicochetMatrixCell.class].entitytype"), cellType, "Cell");
				matrix.AddChild(cell);
				cell.EntityData.SetPropertyValue("m_eBulletType", new SerializedValue("EHM5SoundBulletType", bank[0]));
				cell.EntityData.SetPropertyValue("m_eRicochetType", new SerializedValue("EHM5SoundRicochetType", "Metal"));
				cell.EntityData.SetPropertyValue("m_WaveBankResourceID", new ResourceID(bank[1]));
			}

			using (var form = new Form())
			{
				int width, height;
				Control grid = ShowMatrixGrid(form, matrix, out width, out height);
				var fields = BindingFlags.Instance | BindingFlags.NonPublic;
				var tooltip = (ToolTip)grid.GetType().BaseType.GetField("cellTooltip", fields).GetValue(grid);

				typeof(Control).GetMethod("OnMouseMove", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.None, 0, width + 2, height + 2, 0) });
				Assert.AreEqual("assembly:/sound/shots.wavebank", tooltip.GetToolTip(grid));
				typeof(Control).GetMethod("OnMouseMove", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.None, 0, 2 * width + 2, height + 2, 0) });
				Assert.AreEqual("", tooltip.GetToolTip(grid));
			}
		}

		/// <summary>
		/// A ricochet grid whose ricochet types (its rows) carry only a pitch, fewer parameters
		/// than its bullet types (its columns).
		/// </summary>
		class PitchOnlyRowsControl : SoundMatrixEditor.SoundRicochetMatrixControl
		{
			public override string[] EntityRowParameterName
			{
				get { return new[] { "m_aRicochetTypePitch" }; }
			}

			public int CellHeight
			{
				get { return cellHeight; }
			}
		}

		/// <summary>
		/// In a grid whose rows carry fewer parameters than its columns, dragging a row's label in
		/// the left header column up raises that row's value (the label was counted among the
		/// column parameters, so the drag read past the row parameters and threw
		/// IndexOutOfRangeException).
		/// </summary>
		[Test]
		public void DraggingARowLabelUpRaisesThatRowsValueWhenRowsHaveFewerParametersThanColumns()
		{
			AddEnum("EHM5SoundBulletType", "Pistol", "Rifle");
			AddEnum("EHM5SoundRicochetType", "Metal", "Wood");
			RepositoryEditor.AddType(FloatListType, new BuiltinType("TArray<float32>", "TArray<float32>"));
			RepositoryEditor.Run(DragRowLabel);
		}

		static void DragRowLabel()
		{
			var type = new EntityType("ZHM5SoundRicochetMatrix");
			type.PropertyInfos.Add(new PropertyInfo("m_aRicochetTypePitch", FloatListType, new Dictionary<string, string>()));
			Entity matrix = Entity.CreateEntity(new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundRicochetMatrix.class].entitytype"), type, "Ricochets");
			RepositoryEditor.Scene.AddChild(matrix);
			matrix.EntityData.SetPropertyValue("m_aRicochetTypePitch", new List<float> { 0f, 0f });

			using (var form = new Form())
			{
				var grid = new PitchOnlyRowsControl { Size = new Size(783, 1056) };
				form.Controls.Add(grid);
				form.Show();
				grid.SetEntity(matrix);
				var fields = BindingFlags.Instance | BindingFlags.NonPublic;
				// The pitch label sits at the bottom of the Wood row's header cell; 10 pixels up adds 1.
				int y = 3 * grid.CellHeight - 2;
				typeof(Control).GetMethod("OnMouseDown", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, y, 0) });
				typeof(Control).GetMethod("OnMouseMove", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 2, y - 10, 0) });
				typeof(Control).GetMethod("OnMouseUp", fields).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, y - 10, 0) });
			}

			Assert.AreEqual("0 1", string.Join(" ", (List<float>)matrix.GetPropertyValue("m_aRicochetTypePitch")));
		}
	}
}
