/*
 * Edits a TrackBreakpoint through the dialog's controls, with one breakpoint object serving as the
 * state that both sides read and write. The constructor and the BreakpointData setter push the
 * object's values into the controls through syncUI. Each control's change handler writes its new
 * value straight back into that same object, so when the dialog closes the object already holds
 * what the user entered. The breakpoint ID box is enabled only while the operation is a break.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BehaviorTreePacker;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    public partial class BreakpointDialog : Form
    {
        /// <summary>
        /// Created once in the constructor and never replaced; the BreakpointData setter copies
        /// into it instead.
        /// </summary>
        protected TrackBreakpoint breakpoint;

        //---------------------------------------------------------------------------------------

        public BreakpointDialog()
        {
            InitializeComponent();

            // This must exist before syncUI runs, because setting control values there raises the
            // change handlers, which write into this object.
            breakpoint = new TrackBreakpoint();
            breakpoint.Condition = "";
            breakpoint.Operation = BreakpointOperation.BO_PAUSE;

            syncUI();
        }

        public TrackBreakpoint BreakpointData
        {
            get { return breakpoint;  }
            set 
            { 
                // Copy is called on the dialog's own instance instead of storing value, so the
                // getter keeps returning the same reference for the dialog's whole life.
                breakpoint.Copy(value);
                syncUI();
            }
        }


        private void txtCondition_TextChanged(object sender, EventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null)
                breakpoint.Condition = box.Text;
        }

        private void txtBreakpointID_TextChanged(object sender, EventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null)
                breakpoint.BreakpointID = box.Text;
        }

        private void rbPause_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton bt = sender as RadioButton;
            // This handler also runs when the button is unchecked. In that case only the enable
            // state below is refreshed, from whatever Operation is stored.
            if ((bt != null) && (bt.Checked))
                breakpoint.Operation = BreakpointOperation.BO_PAUSE;
            if (breakpoint.Operation == BreakpointOperation.BO_BREAK)
            {
                txtBreakpointID.Enabled = true;
                lbOptionalBreakpointID.ForeColor = Color.Black;
            }
            else
            {
                txtBreakpointID.Enabled = false;
                lbOptionalBreakpointID.ForeColor = Color.Gray;
            }
        }

        private void rbBreak_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton bt = sender as RadioButton;
            if ((bt != null) && (bt.Checked))
                breakpoint.Operation = BreakpointOperation.BO_BREAK;
            // Whichever operation handler runs last reads the stored Operation, so the ID box ends
            // up enabled only for BO_BREAK. A disabled box keeps its text and the stored ID.
            if (breakpoint.Operation == BreakpointOperation.BO_BREAK)
            {
                txtBreakpointID.Enabled = true;
                lbOptionalBreakpointID.ForeColor = Color.Black;
            }
            else
            {
                txtBreakpointID.Enabled = false;
                lbOptionalBreakpointID.ForeColor = Color.Gray;
            }
        }

        private void rbTrackOnly_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton bt = sender as RadioButton;
            // Only the newly checked button writes Check; the button losing its check changes
            // nothing.
            if ((bt != null) && (bt.Checked))
                breakpoint.Check = BreakpointCheck.BC_ITEM;
        }

        private void rbLogOnly_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton bt = sender as RadioButton;
            if ((bt != null) && (bt.Checked))
                breakpoint.Check = BreakpointCheck.BC_LOG;
        }

        private void rbTrackAndLog_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton bt = sender as RadioButton;
            if ((bt != null) && (bt.Checked))
                breakpoint.Check = BreakpointCheck.BC_BOTH;
        }

        public void syncUI()
        {
            txtCondition.Text = breakpoint.Condition;

            if (breakpoint.Operation == BreakpointOperation.BO_PAUSE)
            {
                rbPause.Checked = true;
                rbBreak.Checked = false;
            }
            else
            {
                rbBreak.Checked = true;
                rbPause.Checked = false;
            }
            txtBreakpointID.Text = breakpoint.BreakpointID;

            if (breakpoint.Check == BreakpointCheck.BC_ITEM)
            {
                rbTrackOnly.Checked = true;
                rbLogOnly.Checked = false;
                rbTrackAndLog.Checked = false;
            }
            else if (breakpoint.Check == BreakpointCheck.BC_LOG)
            {
                rbTrackOnly.Checked = false;
                rbLogOnly.Checked = true;
                rbTrackAndLog.Checked = false;
            }
            else
            {
                // Any Check value other than BC_ITEM or BC_LOG selects the Both button.
                rbTrackOnly.Checked = false;
                rbLogOnly.Checked = false;
                rbTrackAndLog.Checked = true;
            }
            // The enable rule is repeated here so that a loaded breakpoint shows the right state
            // even when its radio button was already checked and no CheckedChanged event fires.
            if (breakpoint.Operation == BreakpointOperation.BO_BREAK)
            {
                txtBreakpointID.Enabled = true;
                lbOptionalBreakpointID.ForeColor = Color.Black;
            }
            else
            {
                txtBreakpointID.Enabled = false;
                lbOptionalBreakpointID.ForeColor = Color.Gray;
            }
        }
        
    }
}
