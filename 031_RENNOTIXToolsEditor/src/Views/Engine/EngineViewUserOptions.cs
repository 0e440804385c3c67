/*
 * Exposes the engine view's fullscreen monitor as an option that a property grid can show under
 * the "Engine View" category. The property reads and writes straight through to the wrapped
 * EngineView, so the grid always shows the view's current value and holds no copy of its own.
 */
namespace RENNOTIX.Tools.Editor.Views.Engine
{
    using System.ComponentModel;
    using System.Windows.Forms; //Screen

    public sealed class EngineViewUserOptions
    {
        // ///////////////////////////////////////////////////////////////////////////
        // public
        // ///////////////////////////////////////////////////////////////////////////
        // properties

        [DisplayName("Monitor to host fullscreen engine view")]
        [Category("Engine View")]
        [Description("The index of the monitor to host the engine view in full screen mode.")]
        public int FullscreenMonitorIndex
        {
            get { return view.FullscreenMonitor; }
            set
            {
                // Accepts -1 and every index below the current monitor count. With two monitors,
                // -1, 0 and 1 are stored, while 2 or -2 leave the view's value unchanged without
                // an error.
                if (value >= -1 && value < Screen.AllScreens.Length)
                {
                    view.FullscreenMonitor = value;
                }
                else
                {
                    // do not save invalid value
                }
            }
        }

        // ///////////////////////////////////////////////////////////////////////////
        // private
        // ///////////////////////////////////////////////////////////////////////////
        // fields

        private EngineView view;

        // ///////////////////////////////////////////////////////////////////////////
        // internal
        // ///////////////////////////////////////////////////////////////////////////

        internal EngineViewUserOptions(EngineView view)
        {
            this.view = view;
        }
    }
}
