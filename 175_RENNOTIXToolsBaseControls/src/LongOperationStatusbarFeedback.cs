using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
    /// <summary>
    /// Shows a label and progress bar for the life of the object and hides and resets them again on
    /// dispose.
    /// </summary>
    public class LongOperationStatusbarFeedback : DisposableUtil.ManagedStrictDisposable, ILongOperationFeedback
    {
        private readonly ToolStripStatusLabel   label;
        private readonly ToolStripProgressBar   progressBar;

        private int stepTreshold;

        public LongOperationStatusbarFeedback(ToolStripStatusLabel label, ToolStripProgressBar progressBar, String text, int stepCount)
        {
            G2Debug.Assert(label != null && progressBar != null && text != null && stepCount > 0);

            this.label = label;
            this.progressBar = progressBar;

            label.Text          = text;
            label.Visible       = true;

            progressBar.Minimum = 0;
            progressBar.Maximum = stepCount;
            progressBar.Value   = 0;
            progressBar.Visible = true;

            // The bar is redrawn only when the step crosses a multiple of this threshold, about
            // 100 times per run. For example, 5000 steps give a threshold of 50, and under 200
            // steps give 1.
            stepTreshold = Math.Max(1, stepCount/100); // divide stepCount by 100, but make it at least 1.

            // DoEvents lets the status bar paint during a blocking operation. It can also process
            // other input in the meantime.
            Application.DoEvents();
        }

        public String Text
        {
            get
            {
                return label.Text;
            }
            set
            {
                G2Debug.Assert(value != null);

                label.Text = value;
                Application.DoEvents();
            }
        }

        public int StepCount
        {
            get
            {
                return progressBar.Maximum;
            }
            set
            {
                G2Debug.Assert(value > 0);

                // The current Value is clamped to the new maximum before the maximum is changed,
                // so that the Value never exceeds the maximum.

                progressBar.Value   = Math.Min(progressBar.Value, value);
                progressBar.Maximum = value;
                stepTreshold = Math.Max(1, value/100); // divide feedback count by 100, but make it at least 1.

                progressBar.Control.Refresh();
            }
        }
        public int Step
        {
            get
            {
                return progressBar.Value;
            }
            set
            {
                G2Debug.Assert(value >= 0 && value <= progressBar.Maximum);

                int previousValue = progressBar.Value;
                progressBar.Value = value;

                // N.B. Do not Refresh on every pixel change because the overhead is too big. Refresh only if
                // value has change integrally compared to the threshold. We don't care what the direction is,
                // only that it has an integral change.
                if (previousValue/stepTreshold != value/stepTreshold)
                {
                    progressBar.Control.Refresh();
                }
            }
        }

        protected override void DisposeManagedResources()
        {
            label.Text          = "";
            label.Visible       = false;

            progressBar.Value   = 0;
            progressBar.Visible = false;
        }
    }
}
