/*
 * Turns unhandled exceptions, GUI thread exceptions, asserts and explicit CrashOnException calls
 * into one crash report and then ends the process or hands over to a debugger. Initialize must run
 * first: it picks the assert action for the mode, hooks the two exception events and records the
 * app name and build name. Every entry point takes lockObject and sets hasCrashed, so only the
 * first failure is reported. Each report is built by AddStateInfo and AddOperationInfo, traced,
 * and then either mailed and ended at once (non-interactive) or shown in a message box offering a
 * debugger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Threading;

using Net = System.Net;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;
using System.Windows.Forms;

namespace RENNOTIX.Tools.G2Utility
{
    public static class CrashHandler
    {
        /// <summary>
        /// Guards customState and hasCrashed. Every reporting path holds it for its whole run.
        /// Monitor locks are re-entrant, so a nested report on the same thread gets in and then
        /// returns at the hasCrashed check.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Extra key/value lines written into every report. SetCustomState replaces the value of an
        /// existing key rather than adding a duplicate line.
        /// </summary>
        private static Dictionary<String, String> customState = new Dictionary<String, String>();

        private static bool nonInteractiveMode;
        private static string bugzillaComponent;
        private static string appName;
        private static string buildName;
        /// <summary>
        /// Set by the first report. Every handler checks it and returns early, so a process yields
        /// at most one report even if several threads fail.
        /// </summary>
        private static bool hasCrashed;
        /// <summary>
        /// Set just before Environment.Exit, so handlers raised during shutdown return without
        /// reporting. Read outside the lock too, as Terminate runs while holding it.
        /// </summary>
        private static volatile bool isTerminating;

        /// <summary>
        /// In non-interactive mode, asserts go to NonInteractiveAssertHandler, which mails and
        /// exits without any dialog. Otherwise they go to AssertHandler, which asks whether to
        /// attach a debugger.
        /// </summary>
        public static void Initialize(string binPath, string newAppName, bool newNonInteractiveMode, string newBugzillaComponent)
        {
            if (newNonInteractiveMode)
            {
                Console.WriteLine(newAppName + " now running in nonInteractiveMode");
                G2Debug.SetAssertAction(NonInteractiveAssertHandler);
            }
            else
            {
                G2Debug.SetAssertAction(AssertHandler);
            }

            bugzillaComponent = newBugzillaComponent;

            nonInteractiveMode = newNonInteractiveMode;

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;

            appName = newAppName;
            buildName = GetBuildName(binPath);
        }

        public static void SetCustomState(string key, string value)
        {
            lock (lockObject)
            {
                customState[key] = value;
            }
        }

        public static void ClearCustomState(string key)
        {
            lock (lockObject)
            {
                customState.Remove(key);
            }
        }

        [DebuggerHidden]
        public static void CrashOnException(Exception ex)
        {
            lock (lockObject)
            {
                if (isTerminating || hasCrashed) { return; }
                hasCrashed = true;

                // Skips two frames, this method and its immediate caller, so the logged stack
                // starts where the exception was handed in.
                var stackTrace = new StackTrace(2, true);
                string crashLog = String.Format(" ********** Application GUI thread \"{0}\" (0x{1:X8}) crashed:\n{2}\n{3}",
                    Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, ex, stackTrace);
                // The hash joins the exception's own frames with the catching stack, so one
                // exception caught at different places hashes differently. Passing true makes
                // Crash terminate even after a debugger break.
                Crash(crashLog, String.Format("{0}|{1}", GetHashContent(ex), GetHashContent(stackTrace)), true);
            }
        }

        [DebuggerHidden]
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            lock (lockObject)
            {
                if (isTerminating || hasCrashed) { return; }
                hasCrashed = true;

                string crashLog = String.Format(" ********** Application GUI thread \"{0}\" (0x{1:X8}) crashed:\n{2}",
                    Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, e.Exception);
                Crash(crashLog, GetHashContent(e.Exception), false);
            }
        }

        [DebuggerHidden]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A thread failing while another one terminates joins that exit: under Mono, one
            // waiting here for the lock keeps Environment.Exit from ending the process.
            if (isTerminating) { Terminate(); }
            lock (lockObject)
            {
                if (isTerminating || hasCrashed) { return; }
                hasCrashed = true;

                string crashLog = String.Format(" ********** Application thread \"{0}\" (0x{1:X8}) crashed:\n{2}",
                    Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, e.ExceptionObject);

                string hashContent;
                // An exception object that is not an Exception has no stack to hash, so its
                // ToString text is used as the hash input instead.
                if (e.ExceptionObject is Exception)
                {
                    var exception = (Exception)e.ExceptionObject;
                    hashContent = GetHashContent(exception);
                }
                else
                {
                    hashContent = e.ExceptionObject.ToString();
                }
                Crash(crashLog, hashContent, false);
            }
        }

        private static void NonInteractiveAssertHandler(string message)
        {
            lock (lockObject)
            {
                if (isTerminating || hasCrashed) { return; }
                hasCrashed = true;

                var stackTrace = new StackTrace(true);
                string assertLog = string.Format(" ********** Application asserted on thread \"{0}\" (0x{1:X8}):\n{2}\nStack trace:\n{3}",
                    Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, message, stackTrace);
                // Because Initialize only installs this handler in non-interactive mode, Crash
                // here mails the report and exits without showing a dialog.
                Crash(assertLog, GetAssertHashContent(stackTrace), false);
            }
        }

        [DebuggerHidden]
        private static void AssertHandler(string message)
        {
            // Asserts raised through G2Debug mail the report. Only SendMail's own failure path
            // passes false, so a mail failure does not trigger another mail.
            AssertHandler(message, true);
        }

        [DebuggerHidden]
        private static void AssertHandler(string message, bool sendMail)
        {
            lock (lockObject)
            {
                if (isTerminating || hasCrashed) { return; }
                hasCrashed = true;

                var stackTrace = new StackTrace(true);
                string assertLog = string.Format(" ********** Application asserted on thread \"{0}\" (0x{1:X8}):\n{2}\nStack trace:\n{3}",
                    Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, message, stackTrace);

                if (sendMail)
                {
                    SendCrashMail(AddStateInfo(assertLog, GetAssertHashContent(stackTrace)));
                }

                // The report is shown only when no debugger is present. Answering Yes launches
                // one, and the check below then breaks into it. In every case the process is
                // terminated afterwards.
                if (!Debugger.IsAttached)
                {
                    string dispMsg = FitTextInMessageBox(assertLog) + "\n\nDo you want to attach a debugger?";
                    DialogResult result = MessageBox.Show(dispMsg, "Assert", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        Debugger.Launch();
                    }
                }
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Terminate();
            }
        }

        private static string GetHashContent(Exception exception)
        {
            // Recurses into inner exceptions. For example, a NullReferenceException thrown in Foo,
            // which Bar called, with no inner exception gives "NullReferenceException:Bar,Foo;".
            string innerExceptionText = exception.InnerException != null ? GetHashContent(exception.InnerException) : "";
            return String.Format("{0}:{1};{2}", exception.GetType().Name, GetHashContent(new StackTrace(exception)), innerExceptionText);
        }

        private static string GetAssertHashContent(StackTrace stackTrace)
        {
            return "Assert:" + GetHashContent(stackTrace);
        }

        private static string GetHashContent(StackTrace stackTrace)
        {
            // GetFrames can return null for an empty trace, which yields an empty name list.
            // Frames without a method are dropped.
            var methodNames = from frame in stackTrace.GetFrames() ?? new StackFrame[0] let method = frame.GetMethod() where method != null select method.Name;
            // Distinct, sorted method names only: line numbers and call order are left out, so
            // frames Foo, Bar, Foo give "Bar,Foo", and small edits or reordered calls keep the
            // same hash.
            return String.Join(",", from name in methodNames.Distinct() orderby name select name);
        }

        [DebuggerHidden]
        private static void SendCrashMail(string body)
        {
            string subject = "G2 Crash log: " + appName;
            // Non-empty application options replace the built-in SMTP host and the recipient. The
            // port is fixed at 25, and the sender is built from the current user name.
            string smtpHostOverride = G2Application.Instance.GetApplicationOption("smtpoverride");
            string mailRecipientOverride = G2Application.Instance.GetApplicationOption("crashmailrecipientoverride");
            SendMail(
                smtpHostOverride.IsNullOrEmpty() ? smtpHost : smtpHostOverride,
                25,
                "G2_" + User.GetName().Payload + "@mail.example",
                mailRecipientOverride.IsNullOrEmpty() ? smtpCrashEmail : mailRecipientOverride,
                subject,
                body
            );
        }

        [DebuggerHidden]
        private static void Crash(string crashLog, string hashContent, bool isCrashOnException = false)
        {
            string extendedOutput = "";
            // If building or tracing the report throws, whatever text was built so far gets a note
            // and the inner stack trace, and the crash still goes on.
            try
            {
                extendedOutput = AddStateInfo(crashLog, hashContent);
                TraceSink.TraceError(appName, extendedOutput);
            }
            catch (Exception e)
            {
                extendedOutput += "\nCrash inside CrashHandler! Stack trace was:\n" + e.StackTrace;
            }

            // Terminate calls Environment.Exit, so in this mode control never reaches the dialog
            // below.
            if (nonInteractiveMode)
            {
                SendCrashMail(extendedOutput);
                Terminate();
            }

            if (!Debugger.IsAttached)
            {
                // The text is cut to about 43 lines so the box fits on screen. Yes launches a
                // debugger and falls through to the break below. No mails the report and exits.
                var result = MessageBox.Show("(Press Ctrl-C to copy the contents of this dialog.)\n\n" + FitTextInMessageBox(extendedOutput) + "\n\n Do you want to launch a debugger?", "Unhandled exception", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    Debugger.Launch();
                }
                else
                {
                    SendCrashMail(extendedOutput);
                    Terminate();
                }
            }
            Debugger.Break();
            // Only CrashOnException asks for an exit after the break. The event handlers just
            // return, which leaves further handling to the runtime or the message loop.
            if (isCrashOnException)
            {
                Terminate();
            }
        }

        private static string AddStateInfo(string crashLog, string hashContent)
        {
            StringBuilder output = new StringBuilder();

            output.AppendFormat("Time: {0}\n", DateTime.Now);
            output.AppendFormat("Commandline: {0}\n", Environment.CommandLine);
            output.AppendFormat("User: {0}@{1}\n", User.GetName().Payload, Environment.MachineName);
            output.AppendFormat("Build: {0}\n", buildName);

            foreach (string key in customState.Keys)
            {
                output.AppendFormat("{0}: {1}\n", key, customState[key]);
            }
            AddOperationInfo(output);

            if (!string.IsNullOrEmpty(bugzillaComponent))
            {
                output.AppendFormat("Suggested Bugzilla component: {0}\n", bugzillaComponent);
            }

            output.AppendFormat("Working Set: {0:F2} MB ({1})\n", Environment.WorkingSet / 1048576.0, IntPtr.Size == 8 ? "x64" : "x86");
            output.AppendFormat("OS: {0} (CLR {1}, {2} CPUs)\n\n", Environment.OSVersion, Environment.Version, Environment.ProcessorCount);

            // The heading carries the MD5 of the ASCII hash content in compact form, so reports of
            // the same failure share an identifier.
            output.AppendFormat("Crash log ({0}):\n", new MD5(Encoding.ASCII.GetBytes(hashContent)).CompactStringRepresentation());
            output.Append(crashLog);
            return output.ToString();
        }

        private static void AddOperationInfo(StringBuilder extendedOutput)
        {
            // Three optional sections: operations still open on the failing thread, operations
            // started by the user on any thread, and finished operations from the last two minutes
            // together with their age in seconds.
            var currentOperations = CurrentOperations.OnThread(Thread.CurrentThread.ManagedThreadId);
            if (currentOperations.Any())
            {
                extendedOutput.AppendFormat("Unfinished Operations on crashing thread:{0}", Environment.NewLine);
                foreach (var operation in currentOperations)
                {
                    extendedOutput.AppendLine(operation.ToString());
                }
                extendedOutput.AppendLine();
            }

            var userOperations = CurrentOperations.StartedByUser();
            if (userOperations.Any())
            {
                extendedOutput.AppendFormat("User Operations across all threads:{0}", Environment.NewLine);
                foreach (var operation in userOperations)
                {
                    extendedOutput.AppendLine(operation.ToString());
                }
                extendedOutput.AppendLine();
            }

            var relevantOperations = CurrentOperations.History().Where(IsRecentEnoughForPrinting);
            if (relevantOperations.Any())
            {
                extendedOutput.AppendFormat("Finished Operations leading up to the crash:{0}", Environment.NewLine);
                var now = DateTime.Now;
                foreach (var operation in relevantOperations)
                {
                    // Age is truncated to whole seconds. For example, an operation finished 90.7
                    // seconds before the crash prints "(90 seconds ago)".
                    int secondsAgo = (int)(now - operation.Item2).TotalSeconds;
                    extendedOutput.AppendFormat("{0} ({1} seconds ago)", operation.Item1, secondsAgo);
                    extendedOutput.AppendLine();
                }
                extendedOutput.AppendLine();
            }
        }

        private static bool IsRecentEnoughForPrinting(Tuple<Operation, DateTime> operation)
        {
            // An operation finished 119 seconds ago is listed, one finished 150 seconds ago is
            // not.
            TimeSpan recentTreshold = TimeSpan.FromSeconds(120);
            return DateTime.Now - operation.Item2 < recentTreshold;
        }

        private static string FitTextInMessageBox(string message)
        {
            int lineBreaks = 0;
            for (int i = 0; i < 43 && lineBreaks != -1; lineBreaks = message.IndexOf('\n', lineBreaks + 1), i++)
            {
            }
            if (lineBreaks == -1)
            {
                return message;
            }
            return message.Substring(0, lineBreaks) + "\n...";
        }

        private static string GetBuildName(string binPath)
        {
            string versionFile = Path.Combine(binPath, "version.txt");
            if (File.Exists(versionFile))
            {
                try
                {
                    using (var stream = new FileStream(versionFile, FileMode.Open, FileAccess.Read))
                    using (var reader = new StreamReader(stream))
                    {
                        // Only the first line of version.txt is used. An empty file gives null. A
                        // read error returns "N/A: " followed by the exception text, and a missing
                        // file returns plain "N/A".
                        string buildName = reader.ReadLine();
                        reader.Close();
                        return buildName;
                    }
                }
                catch (Exception e)
                {
                    return string.Format("N/A: {0}", e);
                }
            }
            else
            {
                return "N/A";
            }
        }

        [DebuggerHidden]
        private static void SendString(Socket socket, string text)
        {
            byte[] logBytes = Encoding.ASCII.GetBytes(text);
            // Socket.Send may accept fewer bytes than asked for, so the loop resends from the
            // current offset until every byte has gone out.
            for (int sent = 0; sent < logBytes.Length; )
            {
                sent += socket.Send(logBytes, sent, logBytes.Length - sent, SocketFlags.None);
            }
        }

        [DebuggerHidden]
        private static void SendMail(string host, int smtpPort, string from, string to, string subject, string body)
        {
            try
            {
                var sc = new SmtpClient(host, smtpPort);
                var mm = new MailMessage();
                mm.Subject = subject;
                mm.To.Add(to);
                mm.From = new MailAddress(from);
                mm.Body = body;
                sc.Send(mm);
            }
            catch (Exception e)
            {
                // On the crash paths hasCrashed is already set, so this nested assert re-enters
                // the lock and returns at once without a dialog. sendMail false keeps it from
                // mailing again.
                AssertHandler(
                    string.Format("Couldn't send crash mail. Host={0}, SMTP port={1}, From={2}, To={3}, Subject={4}\n" +
                    "Exception= {5}: {6}", host, smtpPort, from, to, subject, e.GetType().FullName, e.Message), false);
            }
        }

        private static void Terminate()
        {
            isTerminating = true;
            Environment.Exit(1);
        }

        private const string smtpHost = "smtp.mail.example";
        private const string smtpCrashEmail = "g2-crash@mail.example";
    }

}
