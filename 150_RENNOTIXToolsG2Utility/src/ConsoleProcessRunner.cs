/*
 * Starts an external console program with no window and no shell, redirects its standard output
 * and error, and raises an event for each line as it arrives on a background thread. An instance
 * holds at most one Process: Start creates it, Stop kills it if it is still running and disposes
 * it, and Restart chains the two. The static RunBlocking overloads wrap a throwaway runner. They
 * gather both streams into one shared list under a lock, wait with an optional timeout, and then
 * copy the lines into the caller's list and error builder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public class ConsoleProcessRunner
    {
        #region Fields

        /// <summary>
        /// Null until Start and again after Stop; HasExited, ExitCode and WaitForExit read it
        /// directly, so they belong between Start and Stop.
        /// </summary>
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
            // Copying the event to a local keeps the null check and the call on the same delegate,
            // even if a subscriber leaves in between.
            OutputLineEmittedHandler handler = OutputLineEmitted;
            // Data is null once the redirected stream closes; that end marker is not passed on, so
            // handlers only see real lines.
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
            // Redirecting the streams requires UseShellExecute to be false, which is set below.
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.OutputDataReceived += OnOutputDataReceived;
            process.ErrorDataReceived += OnErrorDataReceived;
            // Process.Start throws when the file cannot be run; RunBlocking turns that into a
            // failure result.
            bool result = process.Start();
            if (result)
            {
                // Asynchronous reading begins only after a successful start, and from then on
                // lines reach the two handlers above.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            return result;
        }


        public void Stop()
        {
            G2Debug.Assert(process != null, "Process not started");

            // Only a running process is killed; an exited one is released all the same, so Start
            // can run it again.
            if (process.HasExited == false)
            {
                process.CancelOutputRead();
                process.Kill();
            }
            process.Dispose();
            process = null;
        }


        public bool Restart()
        {
            // Stopping any current process first keeps the assertion in Start from firing.
            if (process != null)
                Stop();
            return Start();
        }


        public int WaitForExit()
        {
            // Blocks with no time limit.
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Unlike Stop, this leaves the Process object in place, so ExitCode stays readable. It
        /// does nothing when the process was never started or has already exited.
        /// </summary>
        public void Kill()
        {
            if (process != null && process.HasExited == false)
                process.Kill();
        }


        /// <summary>
        /// Runs a tool to its end (no time limit) and gives its exit code.
        /// </summary>
        public static Result<int> RunBlocking(string processPath, string commandLine)
        {
            // A timeout of -1 means no limit in the full overload.
            return RunBlocking(processPath, commandLine, -1, null, null, null);
        }


        public static Result<int> RunBlocking(string processPath, string commandLine, int timeoutMs, List<string> outputLines)
        {
            return RunBlocking(processPath, commandLine, timeoutMs, outputLines, null, null);
        }


        public static Result<int> RunBlocking(string processPath, string commandLine, List<string> outputLines, Func<string, bool> isErrorLine, StringBuilder errorMessage)
        {
            return RunBlocking(processPath, commandLine, -1, outputLines, isErrorLine, errorMessage);
        }


        /// <summary>
        /// Runs a tool and waits for it at most timeoutMs (negative: no limit). The path may be quoted
        /// and hold %VARIABLES%. Every line of standard output and error goes to outputLines; lines
        /// that isErrorLine picks out also go to errorMessage. Fails when the tool cannot be started
        /// or is killed on timeout.
        /// </summary>
        public static Result<int> RunBlocking(string processPath, string commandLine, int timeoutMs, List<string> outputLines, Func<string, bool> isErrorLine, StringBuilder errorMessage)
        {
            // Trimming spaces before quotes matters: for input `  "C:\a b\t.exe" ` the spaces go
            // first, then the quotes, giving C:\a b\t.exe.
            string path = Environment.ExpandEnvironmentVariables(processPath).Trim().Trim('"');
            var lines = new List<string>();
            var runner = new ConsoleProcessRunner(path, commandLine);
            // Both stream handlers run on other threads and may add at the same moment; the lock
            // guards the list, and one list keeps lines in arrival order.
            OutputLineEmittedHandler collect = line => { lock (lines) lines.Add(line); };
            runner.OutputLineEmitted += collect;
            runner.ErrorLineEmitted += collect;

            try
            {
                if (!runner.Start())
                    return Result.Failure("Starting '{0}' FAILED.", path);
            }
            catch (Exception e)
            {
                return Result.Failure("Starting '{0}' FAILED: {1}", path, e.Message);
            }

            // A negative timeout becomes int.MaxValue ms (about 24.8 days); 0 only checks whether
            // the tool has already exited.
            bool exited = runner.process.WaitForExit(timeoutMs < 0 ? int.MaxValue : timeoutMs);
            if (!exited)
            {
                // On timeout the tool is killed and any lines it wrote are dropped; the caller
                // gets only the failure.
                runner.Kill();
                return Result.Failure("'{0} {1}' did not finish within {2} ms.", path, commandLine, timeoutMs);
            }

            // The parameterless wait returns once the redirected streams are drained.
            runner.process.WaitForExit();
            // The lock keeps any late handler call from changing the list while it is walked.
            lock (lines)
            {
                foreach (string line in lines)
                {
                    if (outputLines != null)
                        outputLines.Add(line);
                    // Lines reach errorMessage only when both the builder and the predicate are
                    // given.
                    if (errorMessage != null && isErrorLine != null && isErrorLine(line))
                        errorMessage.AppendLine(line);
                }
            }

            // Any exit code, non-zero included, is a success result; callers must check the value
            // themselves.
            return Result.Success(runner.process.ExitCode);
        }
        #endregion
    }
}
