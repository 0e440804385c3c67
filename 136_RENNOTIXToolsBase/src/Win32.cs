using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.Base
{
    /// <summary>
    /// Helpers for starting and handling Windows processes.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Starts an executable: <c>new ProcessSpawner(exe).CommandLine(args).NoWindow().Spawn()</c>.
        /// </summary>
        public sealed class ProcessSpawner
        {
            private readonly ProcessStartInfo startInfo;

            public ProcessSpawner(string executable)
            {
                startInfo = new ProcessStartInfo(executable)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(executable))
                };
            }

            public ProcessSpawner CommandLine(string commandLine)
            {
                startInfo.Arguments = commandLine;
                return this;
            }

            public ProcessSpawner NoWindow()
            {
                startInfo.CreateNoWindow = true;
                return this;
            }

            /// <summary>
            /// Starts the process. Throws <see cref="FileNotFoundException"/> when the executable
            /// does not exist and <see cref="Win32Exception"/> when it cannot be started.
            /// </summary>
            public Process Spawn()
            {
                if (!File.Exists(startInfo.FileName))
                {
                    throw new FileNotFoundException("Executable not found", startInfo.FileName);
                }

                return Process.Start(startInfo);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true)]
        private static extern bool NativeAllocConsole();

        /// <summary>
        /// Opens a console window for the process (kernel32 AllocConsole). Where there is no
        /// kernel32 (not Windows) the process keeps the console it has, and false is returned.
        /// </summary>
        public static bool AllocConsole()
        {
            try
            {
                return NativeAllocConsole();
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "CheckRemoteDebuggerPresent", SetLastError = true)]
        private static extern bool NativeCheckRemoteDebuggerPresent(IntPtr hProcess, ref bool isDebuggerPresent);

        /// <summary>
        /// Tells whether a debugger is attached to the process (kernel32 CheckRemoteDebuggerPresent).
        /// Where there is no kernel32 (not Windows) the check fails and false is returned.
        /// </summary>
        public static bool CheckRemoteDebuggerPresent(IntPtr hProcess, ref bool isDebuggerPresent)
        {
            try
            {
                return NativeCheckRemoteDebuggerPresent(hProcess, ref isDebuggerPresent);
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
        private static extern bool NativeFreeConsole();

        /// <summary>
        /// Detaches the process from its console (kernel32 FreeConsole). Where there is no
        /// kernel32 (not Windows) there is no console to detach from, and false is returned.
        /// </summary>
        public static bool FreeConsole()
        {
            try
            {
                return NativeFreeConsole();
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
