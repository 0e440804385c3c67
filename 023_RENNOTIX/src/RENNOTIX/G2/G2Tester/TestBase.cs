/*
 * Root of the tester's tests. Start wraps one run in a TeamCity suite named G2Tester and a test
 * named after the concrete class. A false return from TryRunInternal is reported with the message
 * and details it supplies. Derived classes also get the application path, the launch arguments, a
 * way to kill G2 processes and a directory helper.
 */
using System;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using System.Threading;
using System.Windows.Forms;
using memorytracker;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.Base.TeamCity;

namespace RENNOTIX.G2.G2Tester
{
    public abstract class TestBase
    {
        protected readonly string ApplicationPath;
        protected string CommandLineArguments;

        protected TestBase(string appPath)
        {
            ApplicationPath = appPath;
        }

        public void Start()
        {
            using (var suite = new TeamCityUnitTestSuiteScope("G2Tester"))
            using (var scope = new TeamCityUnitTestScope(GetType().Name, true))
            {
                string errorMessage, errorDetails;

                // Only a false return marks the test failed. If TryRunInternal throws, the using
                // blocks still dispose both scopes.
                if (!TryRunInternal(out errorMessage, out errorDetails))
                    scope.Fail(errorMessage, errorDetails);
            }
        }

        protected abstract bool TryRunInternal(out string errorMessage, out string errorDetails);
        
        protected void KillG2Processes()
        {
            // Runs KillG2Processes.js from the project path through cmd start /wait, then pumps
            // messages every 100 ms until cmd exits.
            var killer = new Runner("cmd", "/c start /wait " + Path.Combine(ProjectPath.Path, "KillG2Processes.js"), "KillG2Processes.js");
            killer.Execute();
            while (!killer.HasExited)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }

        }

        /// <summary>
        /// Create a directory.
        /// </summary>
        /// <param name="path">Path of directory to create.</param>
        protected string CreateDirectory(string path)
        {
            // Returns null when the directory already exists or was created, and the exception
            // text when access is denied. Other exceptions propagate.
            string message = null;
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (UnauthorizedAccessException e)
                {
                    message = e.ToString();
                }
            }

            return message;
        }
    }
}
