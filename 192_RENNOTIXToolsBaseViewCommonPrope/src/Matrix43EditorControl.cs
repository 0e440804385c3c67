/*
 * Edits a Matrix43 as two three-component spinner rows: edPos holds the translation and edRot
 * holds Euler rotation angles. The Value getter rebuilds a matrix from the spinners, and the
 * setter writes them back as clamped decimals. Spinner events go through handlers that wrap
 * rotation angles into -180..180, track a drag between its start and finish, and re-raise them as
 * this control's own events. The ignoreSpinnerValueChanged flag swallows ValueChanged while the
 * code itself writes to the spinners. The dragging field blocks outside writes for the duration of
 * a drag.
 */
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    public sealed partial class Matrix43EditorControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Lets the per-component methods pick a spinner by MatrixComponent; the constructor fills
        /// in only Rotation and Translation.
        /// </summary>
        private readonly EnumDictionary<MatrixComponent, VectorSpinners> spinners = new EnumDictionary<MatrixComponent, VectorSpinners>();

        public Matrix43EditorControl()
        {
            InitializeComponent();

            // Created in the constructor because it is readonly, and RaiseValueChanged reads it on
            // every spinner change.
            ignoreSpinnerValueChanged = new ScopeFlag();

            spinners[MatrixComponent.Rotation] = edRot;
            spinners[MatrixComponent.Translation] = edPos;
        }

        public string UndefinedText
        {
            set
            {
                foreach (var spinnerControl in spinners.Values)
                {
                    spinnerControl.UndefinedText = value;
                }
            }
        }

        public Matrix43 Value
        {
            get
            {
                // Each row is read as three decimals (indices 0 to 2) and narrowed to float.
                var pos = new Vector3((float)edPos.GetValue(0), (float)edPos.GetValue(1), (float)edPos.GetValue(2));
                var rot = new Vector3((float)edRot.GetValue(0), (float)edRot.GetValue(1), (float)edRot.GetValue(2));

                // The rotation part comes from the Euler angles first; Trans is assigned
                // afterwards so the translation is set on the finished matrix.
                var matrix = Matrix43.FromEulerAngles(rot);
                matrix.Trans = pos;

                return matrix;
            }
            set
            {
                // Dragging support, eg a value that is changed inside the editor when another viewer changes the value.
                if (!dragging)
                {
                    using (ignoreSpinnerValueChanged.Set())
                    {
                        // Float components are converted through ToClampedDecimal so that each one
                        // ends up within what the spinner's decimal value can accept.
                        edPos.Value = ToClampedDecimal(value.Trans.Values);
                        edRot.Value = ToClampedDecimal(value.GetToEulerAngles().Values);
                    }
                }
            }
        }

		public void SetValue(MatrixComponent matrixComponent, int vectorComponent, decimal value)
        {
            // Dragging support, eg a value that is changed inside the editor when another viewer changes the value.
            if (!dragging)
            {
                using (ignoreSpinnerValueChanged.Set())
                {
                    // The vectorComponent index is passed straight to the spinner chosen by
                    // matrixComponent.
                    spinners[matrixComponent].SetValue(vectorComponent, value);
                }
            }
        }

        public decimal GetValue(MatrixComponent matrixComponent, int vectorComponent)
        {
            return spinners[matrixComponent].GetValue(vectorComponent);
        }

        public bool ReadOnly
        {
            // Only edPos is read, which holds because the setter always changes both spinners
            // together.
            get { return edPos.ReadOnly; }
            set
            {
                edPos.ReadOnly = value;
                edRot.ReadOnly = value;
            }
        }

        #endregion

        #region Undefined value handling

        public bool IsUndefined(MatrixComponent matrixComponent, int vectorComponent)
        {
            return spinners[matrixComponent].IsUndefined(vectorComponent);
        }

        public void SetUndefined(MatrixComponent matrixComponent, int vectorComponent, bool value)
        {
            spinners[matrixComponent].SetUndefined(vectorComponent, value);
        }

        #endregion

        #region Events
        public event MatrixValueChanged ValueChanged;
        public event MatrixValueChanged ValueChangesStarted;
        public event MatrixValueChanged ValueChangesFinished;

        /// <summary>
        /// This is necessary to avoid using OnKeyDown which doesn't work due to VectorSpinner consuming all events directly.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                Matrix43 test = Value; // NOTE: Needed to convert the data into "legal" range for the custom control.
                RaiseValueChanged();
                // Returning true tells WinForms the Return key was handled, so base dialog-key
                // processing does not also act on it.
                return true;
            }
            else
                return base.ProcessDialogKey(keyData);
        }

        private void RaiseValueChanged()
        {
            // Only ValueChanged is gated by the flag; the started and finished events always fire
            // when they have subscribers.
            if (!ignoreSpinnerValueChanged.IsSet)
            {
                if (ValueChanged != null)
                    ValueChanged(this);
            }
        }

        private void RaiseValueChangesStarted()
        {
            if (ValueChangesStarted != null)
            {
                ValueChangesStarted(this);
            }
        }

        private void RaiseValueChangesFinished()
        {
            if (ValueChangesFinished != null)
            {
                ValueChangesFinished(this);
            }
        }

        #endregion

        #region UI event handlers

        private void spinner_ValueChanged(VectorSpinners sender, int index)
        {
            if (sender == edRot)
            {
                var angles = edRot.Value;
                // For example, an angle of 190 becomes -170, and -540 becomes -180 because the
                // loop stops once the value is no longer below -180.
                if (MoveRotationIntoRange(angles))
                {
                    using (ignoreSpinnerValueChanged.Set())
                    {
                        // Writing back under the flag stops this write from raising a second
                        // ValueChanged, so only the call below reports the change.
                        edRot.Value = angles;
                    }
                }
            }
            RaiseValueChanged();
        }

        /// <summary>
        /// Works on the given array in place and returns true if any entry was shifted by a
        /// multiple of 360.
        /// </summary>
        private static bool MoveRotationIntoRange(decimal[] angles)
        {
            bool changed = false;
            for (int i = 0; i < angles.Length; i++)
            {
                while (angles[i] < -180)
                {
                    angles[i] += 360;
                    changed = true;
                }
                while (angles[i] > 180)
                {
                    angles[i] -= 360;
                    changed = true;
                }
            }
            return changed;
        }

        private void spinner_ValueChangesBegin(VectorSpinners sender, int index)
        {
            // Start and finish must alternate; a second start without a finish trips the assert.
            G2Debug.Assert(!dragging);
            dragging = true;
            RaiseValueChangesStarted();
        }

        private void spinner_ValueChangesFinished(VectorSpinners sender, int index)
        {
            G2Debug.Assert(dragging);
            // Dragging is cleared first, because the Value setter two lines down does nothing
            // while dragging is true.
            dragging = false;
            var test = Value; // NOTE: Needed to convert the data into "legal" range for the custom control.
            Value = test; //HACK: To update the view with the actual value.
            RaiseValueChangesFinished();
		}

		#endregion

		#region Misc

		private bool dragging;

		private readonly ScopeFlag ignoreSpinnerValueChanged;

		/// <summary>
		/// The result has the same length as the input, and each float is converted by
		/// G2Math.ToClampedDecimal.
		/// </summary>
		private static decimal[] ToClampedDecimal(float[] values)
		{
			var vector = new decimal[values.Length];
			for (var i = 0; i < values.Length; i++)
				vector[i] = G2Math.ToClampedDecimal(values[i]);
			return vector;
		}

		#endregion
	}
}
