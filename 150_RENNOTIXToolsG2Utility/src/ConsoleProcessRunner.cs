using System.Diagnostics;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// Runs one console process with redirected output and raises each line through the events. The
    /// events fire on a background thread, not on the caller's thread.
    /// </summary>
    public class ConsoleProcessRunner
    {
        #region Fields

        private Process process;
        private string processPath;
        private string commandLine;

        #endregion

        #region Constructors

        public ConsoleProcessRunner(string processPath)
            : this(processPath, string.Empty)
        {
        }


        public ConsoleProcessRunner(string processPath, string commandLine)
        {
            this.processPath = processPath;
            this.commandLine = commandLine;
        }

        #endregion

        #region Properties

        public string ProcessPath
        {
            get { return processPath; }
        }


        public string CommandLine
        {
            get { return commandLine; }
        }


        /// <summary>
        /// HasExited, ExitCode and WaitForExit require a prior Start, because the process field is
        /// null until then.
        /// </summary>
        public bool HasExited
        {
            get { return process.HasExited; }
        }


        public int ExitCode
        {
            get { return process.ExitCode; }
        }

        #endregion

        #region Events

        public event OutputLineEmittedHandler OutputLineEmitted;
        public event OutputLineEmittedHandler ErrorLineEmitted;

        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            OutputLineEmittedHandler handler = OutputLineEmitted;
            // A null line marks the end of the stream, so it is not forwarded.
            if (handler != null && e.Data != null)
                handler(e.Data);
        }


        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            OutputLineEmittedHandler handler = ErrorLineEmitted;
            if (handler != null && e.Data != null)
                handler(e.Data);
        }

        #endregion

        #region Methods

        public bool Start()
        {
            G2Debug.Assert(process == null, "Process already started");

            process = new Process();
            process.StartInfo.Arguments = commandLine;
            process.StartInfo.FileName = processPath;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            // Output redirection requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.OutputDataReceived += OnOutputDataReceived;
            process.ErrorDataReceived += OnErrorDataReceived;
            bool result = process.Start();
            if (result)
            {
                // Asynchronous reading starts only after a successful start. Both streams are
                // drained so the child does not block on a full pipe.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            return result;
        }


        public void Stop()
        {
            G2Debug.Assert(process != null, "Process not started");

            // Only a running process is killed and released. An exited process stays assigned.
            if (process.HasExited == false)
            {
                process.CancelOutputRead();
                process.Kill();
                process.Dispose();
                process = null;
            }
        }


        public bool Restart()
        {
            if (process != null)
                Stop();
            return Start();
        }


        public int WaitForExit()
        {
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Unlike Stop, this leaves the process assigned and does nothing when the runner was never
        /// started.
        /// </summary>
        public void Kill()
        {
            if (process != null && process.HasExited == false)
                process.Kill();
        }

        #endregion
    }
}
