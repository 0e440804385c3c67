/*
 * Lets one or more entities' Matrix43 property be edited in a Matrix43EditorControl as three
 * translation values and three Euler rotation values, and writes each edit back to the entities.
 * Setting Target subscribes to the wrapper's ValueChanged and refreshes the control. The ScopeFlag
 * `updating` is raised whenever the flyout itself pushes values in either direction, so the echo
 * events that result are ignored. A continuous adjustment is wrapped in one command between
 * ValueChangesStarted and ValueChangesFinished. On write-back, each entity keeps its own values
 * for components the control shows as undefined.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using System.Collections.Generic;
using RENNOTIX.Tools.CommandSystem;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	#region Matrix43Flyout

	public sealed class Matrix43Flyout :
		DisposableUtil.ManagedStrictDisposable, IFlyOutPropertyEditorControl
	{
		//
		// IPropertyEditorControl implementation
		//
		private IPropertyWrapper target = null;

		#region IPropertyEditorControl.EditEnded

		/// <summary>
		/// The accessors drop every handler, so subscribers never receive this event.
		/// </summary>
		public event EditEndedHandler EditEnded {
			add {
			}
			remove {
			}
		}

		#endregion

		#region IPropertyEditorControl.Target

		public IPropertyWrapper Target {
			get {
				return target;
			}
			// The old wrapper is unhooked before it is replaced so it stops calling this flyout.
			// The control is refreshed before the new handler is attached.
			set {
				if (target != null) {
					target.ValueChanged -= target_ValueChanged;
				}
				target = value;
				if (target != null) {
					UpdateControlFromTarget();
					target.ValueChanged += target_ValueChanged;
				}
			}
		}

		private void target_ValueChanged(IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities)
		{
			// Changes caused by this flyout's own SetMultiple are skipped, so the control is not
			// rebuilt in the middle of an edit.
			if (updating) {
				return;
			}
			UpdateControlFromTarget();
		}

		#endregion

		#region IPropertyEditorControl.Control

		public Control Control {
			get {
				return control;
			}
		}

		#endregion

		#region IPropertyEditorControl.EndEdit

		public void EndEdit()
		{
			// Do nothing
		}

		#endregion

		//
		// Implementation
		//
		private Matrix43EditorControl control;
		/// <summary>
		/// Raised while the flyout writes to the control or to the target. Each handler tests it to
		/// ignore events that the flyout itself caused.
		/// </summary>
		private readonly ScopeFlag updating;
		private EPGFonts fonts;
		/// <summary>
		/// True between ValueChangesStarted and ValueChangesFinished; the asserts check that the
		/// two arrive in pairs.
		/// </summary>
		private bool tracking;

		public Matrix43Flyout()
		{
			fonts = new EPGFonts();

			control = new Matrix43EditorControl();
			control.ValueChanged += control_ValueChanged;
			control.ValueChangesStarted += control_ValueChangesStarted;
			control.ValueChangesFinished += control_ValueChangesFinished;
			control.UndefinedText = "[Multiple values]";
			control.Font = fonts.Normal;

			updating = new ScopeFlag();
		}

		/// <summary>
		/// Clearing Target unhooks target_ValueChanged before the control is disposed.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			if (Target != null) {
				Target = null;
			}

			DisposableUtil.DisposeAndNull(ref control);
			DisposableUtil.DisposeAndNull(ref fonts);
		}

		void control_ValueChanged(Matrix43EditorControl sender)
		{
			if (updating) {
				return;
			}

			// Each entity gets its own rebuilt matrix. For example, if two entities have
			// translation X of 1 and 5, X stays undefined and Y is typed as 3, they end with X 1
			// and 5 and both have Y 3.
			var values = new Dictionary<RENNOTIX.Tools.Editor.Model.Entity, Matrix43>();
			foreach (var entity in target.TargetEntities) {
				values[entity] = ReplaceDefinedComponents(control, (Matrix43)target.Get(entity));
			}
			// Raising `updating` stops target_ValueChanged from re-reading the target while it is
			// being written.
			using (updating.Set()) {
				target.SetMultiple(values);
			}
		}

		void control_ValueChangesFinished(Matrix43EditorControl sender)
		{
			if (updating) {
				return;
			}
			G2Debug.Assert(tracking);
			tracking = false;
			// Closes the command opened in control_ValueChangesStarted, so all intermediate values
			// form one command.
			CommandManager.EndCommand();
		}

		void control_ValueChangesStarted(Matrix43EditorControl sender)
		{
			if (updating) {
				return;
			}
			G2Debug.Assert(!tracking);
			tracking = true;
			CommandManager.BeginCommand("Adjusting transformation");
		}

		void UpdateControlFromTarget()
		{
			using (updating.Set()) {
				// For each component and each axis, the projected float is used as an equality
				// comparer to test whether all target entities agree on that single number.
				foreach (MatrixComponent matrixComponent in EnumUtil.GetValues<MatrixComponent>())
				{
					for(int vectorComponent = 0; vectorComponent < 3; vectorComponent++) {
						Matrix43 value = default(Matrix43); 
						Func<Matrix43, float> method = matrix => GetMatrixComponent(matrix, matrixComponent, vectorComponent);
						bool singleValue = EntityPropertyGridUtility.TryGetSingleValue(target, method.ToEqualityComparer(), out value);
						if (singleValue) {
							// A value is written only when the entities agree; otherwise the cell
							// is marked undefined and shows UndefinedText.
							control.SetValue(matrixComponent, vectorComponent, G2Math.ToClampedDecimal(GetMatrixComponent(value, matrixComponent, vectorComponent)));
						}
						control.SetUndefined(matrixComponent, vectorComponent, !singleValue);
					}
				}
			}

			// This runs outside the `updating` scope because it sets no values that raise
			// ValueChanged.
			control.ReadOnly = target.ReadOnly;
			bool changed = false;
			// The changed font is used only for a single value that differs from the default;
			// multiple values always use the normal font.
			if (target.SingleValue) {
				var value = (Matrix43)target.Get();
				changed = !value.Equals(target.GetDefaultValue());
			}
			control.Font = changed ? fonts.Changed : fonts.Normal;
		}

		private static float GetMatrixComponent(Matrix43 matrix, MatrixComponent matrixComponent, int vectorComponent)
		{
			switch (matrixComponent) {
				case MatrixComponent.Translation:
					return matrix.Trans[vectorComponent];
				case MatrixComponent.Rotation:
					// Euler angles are recomputed from the matrix on every call, once for each
					// axis read.
					var euler = matrix.GetToEulerAngles();
					return euler[vectorComponent];
				// An unexpected component fails a debug assertion and reads as 0.
				default:
					G2Debug.Fail("Unknown matrix component {0}", matrixComponent);
					return 0;
			}
		}

		private static Matrix43 ReplaceDefinedComponents(Matrix43EditorControl control, Matrix43 oldMatrix)
		{
			// Starts from the entity's current translation and Euler angles, so undefined cells
			// keep the entity's own numbers.
			var values = new Dictionary<MatrixComponent, Vector3> { { MatrixComponent.Translation, oldMatrix.Trans }, { MatrixComponent.Rotation, oldMatrix.GetToEulerAngles() } };
			foreach (var matrixComponent in EnumUtil.GetValues<MatrixComponent>()) {
				var vector = values[matrixComponent];
				for (int vectorComponent = 0; vectorComponent < 3; vectorComponent++) {
					if (!control.IsUndefined(matrixComponent, vectorComponent)) {
						// The control holds decimals, which are narrowed to float here.
						vector[vectorComponent] = (float)control.GetValue(matrixComponent, vectorComponent);
					}
				}
				// Stores the edited vector back so the rebuild below uses it.
				values[matrixComponent] = vector;
			}
			// Rotation is built first and translation is assigned afterwards, so the translation
			// is not lost.
			var matrix = Matrix43.FromEulerAngles(values[MatrixComponent.Rotation]);
			matrix.Trans = values[MatrixComponent.Translation];
			return matrix;
		}
	}

	#endregion
}
