/*
 * Mutable breakpoint settings for a debugger track, with helpers to copy from another breakpoint
 * or reset to defaults.
 */
namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    public class TrackBreakpoint
    {
        public BreakpointOperation Operation
        {
            get;
            set;
        }

        public string Condition
        {
            get;
            set;
        }

        public BreakpointCheck Check
        {
            get;
            set;
        }

        public string BreakpointID
        {
            get;
            set;
        }

        /// <summary>
        /// Copies all four properties field by field; a null inBreakpoint throws
        /// NullReferenceException.
        /// </summary>
        public void Copy( TrackBreakpoint inBreakpoint )
        {
            Operation = inBreakpoint.Operation;
            Condition = inBreakpoint.Condition;
            Check = inBreakpoint.Check;
            BreakpointID = inBreakpoint.BreakpointID;
        }

        /// <summary>
        /// Resets to pause-on-item, with empty strings rather than null for the condition and ID.
        /// </summary>
        public void Clear()
        {
            Operation = BreakpointOperation.BO_PAUSE;
            Condition = "";
            Check = BreakpointCheck.BC_ITEM;
            BreakpointID = "";
        }
    }
}
