using System;
using System.Diagnostics;
using System.Linq;
using RENNOTIX.Tools.Connection;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// This class consolidates the results from a connection attempt with the running process info
    /// corresponding to the engine itself and the window handle, in a case of a shared memory window
    /// </summary>
    internal sealed class ConnectionResult
    {
        /// <summary>
        /// Connection to the engine process; the other two fields describe that same engine's
        /// process and window.
        /// </summary>
        public Connection connection;
        public Process engineProcess;
        public IntPtr engineWindowHandle;
    }
}
