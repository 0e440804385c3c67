/*
 * Shows and edits a square grid of collider weights that are stored as child cell entities of one
 * entity, with both axes taken from the same material enum type. SetEntity fills m_Coeffs with
 * defaults, maps each child cell to its enum pair in m_CellEntity, then copies the stored weights
 * over the defaults; DrawCells paints the grid from those two arrays. A left-button drag on an
 * off-diagonal cell changes its weight and writes the complement into the mirrored cell, creating
 * cell entities when needed. Each mouse-down opens a command that the next mouse-up closes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Trace;

namespace SoundMatrixEditor
{
	public class SoundPhysicsImpactMatrixControl : SoundMatrixEditorControlSimple
	{
		#region Variables

		private IContainer components = null;
		/// <summary>
		/// Weights indexed [Y-axis enum value, X-axis enum value]; drag edits keep them within 0 to
		/// 1.
		/// </summary>
		private float[,] m_Coeffs;
		/// <summary>
		/// Existing cell entity for each pair, or null; a non-null entry is drawn green and makes
		/// SetCellAt reuse that entity instead of creating one.
		/// </summary>
		private Entity[,] m_CellEntity;
		#endregion

		#region Methods
		#region Setup/Destroy
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Name = "SoundPhysicsImpactMatrixControl";
			Size = new Size(547, 345);
		}
		
		#endregion

		#region Parameters
		protected override int ParameterCellMarginX
		{
			get { return 9; }
		}

		protected override int MinCellWidth
		{
			get { return 50; }
		}

		protected override int MinCellHeight
		{
			get { return 25; }
		}

		public override ResourceID XAxisTypeID
		{
			get { return new ResourceID("[modules:/hitman5.moduleinfo?ESoundMaterialType.class].pc_typeinfo"); }
		}

		public override ResourceID YAxisTypeID
		{
			get { return new ResourceID("[modules:/hitman5.moduleinfo?ESoundMaterialType.class].pc_typeinfo"); }
		}

		public override ResourceID CellTypeID
		{
			get { return new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundPhysicsImpactMatrixCell.class].entitytype"); }
		}

		public override string[] CellParameterName
		{
			get { return new string[] { "m_fColliderWeight" }; }
		}

		public override string CellColPropertyName
		{
			get { return "m_eListenerMaterial"; }
		}

		public override string CellRowPropertyName
		{
			get { return "m_eColliderMaterial"; }
		}
		#endregion

		#region Draw methods
		protected override void DrawCells(Graphics g)
		{
			DrawCells(g, entity);
		}
		#endregion

		#region Entity properties
		public override void SetEntity(Entity ent)
		{
			base.SetEntity(ent);
			if (ent == null)
				return;

			// Both arrays are rebuilt on every call, so weights from a previous entity never carry
			// over.
			m_Coeffs = new float[numYAxisItems, numXAxisItems];
			m_CellEntity = new Entity[numYAxisItems, numXAxisItems];
			for (int i = 0; i < numYAxisItems; i++)
			{
				for (int j = 0; j < numXAxisItems; j++)
				{
					// Defaults before stored values are read: a diagonal pair gets 1.0, drawn as
					// 100%, and every other pair gets 0.5, drawn as 50%.
					m_Coeffs[i, j] = i == j ? 1.0f : 0.5f;
					m_CellEntity[i, j] = null;
				}
			}

			object listenerMaterialObj = null, colliderMaterialObj = null;
			foreach (Entity entCell in ent.Children)
			{
				// A child missing either enum property is reported and skipped.
				entCell.TryGetPropertyValue(CellRowPropertyName, out listenerMaterialObj);
				entCell.TryGetPropertyValue(CellColPropertyName, out colliderMaterialObj);
				if (listenerMaterialObj == null || colliderMaterialObj == null)
				{
					TraceSink.TraceError("soundphysics", "Cell with property name [{0},{1}] does not exist, do you have an old format of the impact matrix?",
						CellRowPropertyName, CellColPropertyName);
					continue;
				}

				// The stored enum object is turned into its name and back into its numeric value,
				// which then indexes the arrays directly.
				string listenerMaterialName = ((DynamicType)yAxisEnumType).ObjectToString(listenerMaterialObj);
				uint listenerMaterialValue = yAxisEnumType.ValueForName(listenerMaterialName);
				string colliderMaterialName = ((DynamicType)xAxisEnumType).ObjectToString(colliderMaterialObj);
				uint colliderMaterialValue = xAxisEnumType.ValueForName(colliderMaterialName);
				// A second child with the same pair is reported and left unmapped, so the first
				// child stays the one SetCellAt writes to.
				if (m_CellEntity[listenerMaterialValue, colliderMaterialValue] != null)
				{
					TraceSink.TraceError("soundphysics", "coefficient for the pair [{0},{1}] exists more than once", listenerMaterialName, colliderMaterialName);
					G2Debug.Fail("Duplicate coefficients detected in the physics matrix, contact the developer");
					continue;
				}

				m_CellEntity[listenerMaterialValue, colliderMaterialValue] = entCell;
			}

			// Second pass over the base class's entity children: weights found here replace the
			// defaults, and cells whose enum properties can't be read keep their default.
			foreach (Entity entCell in entity.Children)
			{
				int colliderMaterialValue, listenerMaterialValue;
				bool colliderFound = GetEnumPropertyValue(entCell, CellColPropertyName, xAxisEnumType, out colliderMaterialValue);
				bool listenerFound = GetEnumPropertyValue(entCell, CellRowPropertyName, yAxisEnumType, out listenerMaterialValue);
				if ((colliderFound == false) || (listenerFound == false))
					continue;

				object o = null;
				// The cast unboxes, so the property value must be a boxed float.
				if (entCell.TryGetPropertyValue("m_fColliderWeight", out o))
					m_Coeffs[listenerMaterialValue, colliderMaterialValue] = (float)o;
			}
		}
		#endregion

		#region Draw the matrix
		void DrawCells(Graphics g, Entity entity)
		{
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			for (int i = 0; i < numYAxisItems; i++)
			{
				for (int j = 0; j < numXAxisItems; j++)
				{
					int val = (int)System.Math.Round(100f * m_Coeffs[i, j]);
					// Indices are shifted by one so the first row and column stay free, and the
					// 1-pixel shrink leaves a gap between cells; a weight of 0.42 is drawn as 42%.
					RectangleF r = new RectangleF((j + 1) * (cellWidth), (i + 1) * (cellHeight), cellWidth - 1, cellHeight - 1);
					g.FillRectangle(m_CellEntity[i, j] != null ? Brushes.LightSeaGreen : Brushes.LightGray, r);
					g.DrawString(val.ToString() + "%", j == i ? currentSelectionFont : this.Font, Brushes.Black, r, sf);
				}
			}
		}
		#endregion

		#region Mouse handlers
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.DesignMode || entity == null || AreTypeEnumsLoaded() == false)
				return;

			if (dragParameter != -1 && dragXAxisIndex >= 0 && dragYAxisIndex >= 0)
			{
				int row = dragXAxisIndex;
				int col = dragYAxisIndex;
				// Diagonal cells are never edited by dragging.
				if (col != row)
				{
					float oldValue = m_Coeffs[col, row];
					// Each pixel moved up adds 0.01, and the result is rounded to two decimals and
					// then clamped to 0..1. For example, 0.50 with the mouse going from y=200 to
					// y=190 gives 0.60, and the mirrored cell then gets 0.40.
					float newValue = (float)(System.Math.Round(100f * (oldValue + (dragMouseY - e.Y) * 0.01f)) * 0.01);

					if (newValue < 0.0f)
						newValue = 0.0f;
					else if (newValue > 1.0f)
						newValue = 1.0f;

					if (newValue != oldValue)
					{
						SetCellAt(col, row, newValue);
						SetCellAt(row, col, (float)(1.0f - newValue));
						Invalidate();
					}
				}

				// The reference point moves with every event, so the next delta is measured from
				// here and not from the mouse-down point.
				dragMouseX = e.X;
				dragMouseY = e.Y;
			}
		}

		/// <summary>
		/// Stores the weight and writes it to the cell entity at [row, col]. When none is cached,
		/// it first creates a system child entity, sets both of its enum properties from the row
		/// and column values, and caches it.
		/// </summary>
		void SetCellAt(int row, int col, float newValue)
		{
			m_Coeffs[row, col] = newValue;

			Entity cellEntity;
			if (m_CellEntity[row, col] == null)
			{
				cellEntity = CoreEntityCommands.CreateEntity(entity, CellTypeID, "PhysicsImpactCell", true, null);
				cellEntity.IsSystemEntity = true;
				string listenerMaterialName = yAxisEnumType.NameForValue((uint)row);
				string colliderMaterialName = xAxisEnumType.NameForValue((uint)col);
				object listenerMaterial = ((DynamicType)yAxisEnumType).FromString(listenerMaterialName);
				object colliderMaterial = ((DynamicType)xAxisEnumType).FromString(colliderMaterialName);

				cellEntity.SetPropertyValue(CellRowPropertyName, listenerMaterial);
				cellEntity.SetPropertyValue(CellColPropertyName, colliderMaterial);
				m_CellEntity[row, col] = cellEntity;
			}
			else
				cellEntity = m_CellEntity[row, col];

			cellEntity.SetPropertyValue("m_fColliderWeight", newValue);
		}

		protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
		{
			if (this.DesignMode || entity == null || AreTypeEnumsLoaded() == false)
				return;

			FindCurrentCell(e.X, e.Y);
		}

		protected override void HandleMouseDoubleClick(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Closes the command opened in HandleMouseDown, so the SetCellAt writes made during the
		/// drag fall between the two calls.
		/// </summary>
		protected override void HandleMouseUp(object sender, MouseEventArgs e)
		{
			base.HandleMouseUp(sender, e);
			if (this.DesignMode || entity == null || AreTypeEnumsLoaded() == false)
				return;

			CommandManager.EndNonEmptyCommand();
		}

		protected override void HandleMouseDown(object sender, MouseEventArgs e)
		{
			if (this.DesignMode || entity == null || AreTypeEnumsLoaded() == false)
				return;

			// The command begins for any button, before the cell lookup.
			CommandManager.BeginCommand("BeginSetValues");
			FindCurrentCell(e.X, e.Y);
			if (e.Button == MouseButtons.Left)
			{
				dragParameter = -1;
				dragXAxisIndex = dragYAxisIndex = -1;
				// A drag starts only when FindCurrentCell left the cursor on a row or a column;
				// dragParameter 0 marks it active for OnMouseMove.
				if (currentCursorRow != -1 || currentCursorCol != -1)
				{
					dragXAxisIndex = currentCursorCol == -1 ? -1 : currentCursorCol;
					dragYAxisIndex = currentCursorRow == -1 ? -1 : currentCursorRow;
					dragParameter = 0;
					dragMouseX = e.X;
					dragMouseY = e.Y;
				}
			}
		}
		#endregion
		#endregion
	}
}
