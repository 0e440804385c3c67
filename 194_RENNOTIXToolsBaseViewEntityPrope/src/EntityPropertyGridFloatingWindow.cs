using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
	/// <summary>
	/// Tool window with a frozen copy of a property grid, for the entities the grid showed when
	/// it was floated. It closes when its grid runs empty.
	/// </summary>
	public sealed class EntityPropertyGridFloatingWindow : Form
	{
		private static readonly List<EntityPropertyGridFloatingWindow> openWindows = new List<EntityPropertyGridFloatingWindow>();
		private readonly EntityPropertyGridControl grid;

		public EntityPropertyGridFloatingWindow(EntityPropertyGridControl source)
		{
			grid = new EntityPropertyGridControl(source.Host, source) { Dock = DockStyle.Fill };
			grid.Emptied += (sender, e) => Close();
			Controls.Add(grid);
			ClientSize = source.Size;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Properties - " + string.Join(", ", grid.WrapperManager.TargetEntities.Select(entity => entity.Name).ToArray());
			openWindows.Add(this);
		}

		/// <summary>
		/// Raised after a floating window has closed.
		/// </summary>
		public static event EventHandler WindowClosed;

		/// <summary>
		/// Whether a floating window is open for exactly these entities.
		/// </summary>
		public static bool IsWindowOpenedFor(IEnumerable<Entity> entities)
		{
			var entitySet = new HashSet<Entity>(entities);
			return openWindows.Any(window => window.grid.WrapperManager != null && entitySet.SetEquals(window.grid.WrapperManager.TargetEntities));
		}

		public static void CloseAllWindows()
		{
			while (openWindows.Count > 0)
			{
				openWindows[0].Close();
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			openWindows.Remove(this);
			base.OnFormClosed(e);
			if (WindowClosed != null)
			{
				WindowClosed(this, EventArgs.Empty);
			}
		}
	}
}
