/*
 * Finds a running Visual Studio through the COM Running Object Table and uses its DTE automation
 * to open files or activate its main window. VisualStudioInstance caches the instance in a static
 * field. It tries, in order, the entry whose display name carries this process's ID, then one
 * debugging this process, then any version 11 instance. Exceptions in the public actions are
 * written to a log file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using EnvDTE;
using EnvDTE80;

namespace RENNOTIX.Tools.Base
{
	public static class VisualStudioInteraction
	{
		private static DTE2 visualStudioInstance_;

		[DllImport("ole32.dll")]
		private static extern void CreateBindCtx(int reserved, out IBindCtx ppbc);

		[DllImport("ole32.dll")]
		private static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

		/// <summary>
		/// Returns false only when no instance can be found; an exception from the open call is
		/// logged and true is still returned.
		/// </summary>
		public static bool OpenFile(string filename)
		{
			try
			{
				if(VisualStudioInstance == null)
					return false;

				VisualStudioInstance.ItemOperations.OpenFile(filename, EnvDTE.Constants.vsViewKindPrimary);
			}
			catch(System.Exception e)
			{
				ForceLog("! caught exception:\n{0}\n", e.Message, e.StackTrace);
			}
			return true;
		}

		public static bool BringDebuggerToFront()
		{
			try
			{
				if(VisualStudioInstance == null)
					return false;

				VisualStudioInstance.MainWindow.Activate();
			}
			catch(System.Exception e)
			{
				ForceLog("! caught exception:\n{0}\n", e.Message, e.StackTrace);
			}
			return true;
		}

		public static DTE2 VisualStudioInstance
		{
			get
			{
				// A null result is not cached, so each access after a failed search enumerates the
				// Running Object Table again.
				if(visualStudioInstance_ != null)
					return visualStudioInstance_;

				// With findHosting the enumerator yields at most one item and then stops, so
				// SingleOrDefault never sees duplicates.
				visualStudioInstance_ = AllVisualStudioInstances(true).SingleOrDefault();
				if(visualStudioInstance_ == null)
					visualStudioInstance_ = AllVisualStudioInstances(false).FirstOrDefault(IsDebuggerForApplication);
				if(visualStudioInstance_ == null)
					visualStudioInstance_ = AllVisualStudioInstances(false).FirstOrDefault(IsVisualStudio11);
				return visualStudioInstance_;
			}
		}

		public static bool IsDebuggerForApplication(DTE2 visualStudioInstance_)
		{
			IEnumerable<EnvDTE.Process> processes = visualStudioInstance_.Debugger.DebuggedProcesses.Cast<EnvDTE.Process>();
			bool found = processes.Any(process => process.ProcessID == System.Diagnostics.Process.GetCurrentProcess().Id);
			return found;
		}

		public static bool IsVisualStudio11(DTE2 visualStudioInstance_)
		{
			return visualStudioInstance_.Version.StartsWith("11.");
		}

		private static IEnumerable<DTE2> AllVisualStudioInstances(bool findHosting)
		{
			IntPtr fetched = IntPtr.Zero;
			IMoniker[] monikers = new IMoniker[1];
			IRunningObjectTable runningObjectTable;
			GetRunningObjectTable(0, out runningObjectTable);
			IEnumMoniker enumMoniker;
			runningObjectTable.EnumRunning(out enumMoniker);
			enumMoniker.Reset();

			// Next returns 0 (S_OK) while it fetched a moniker; passing IntPtr.Zero means the
			// fetched count is not reported.
			while(enumMoniker.Next(1, monikers, fetched) == 0)
			{
				IBindCtx ctx;
				CreateBindCtx(0, out ctx);
				string name;
				monikers[0].GetDisplayName(ctx, null, out name);

				if(!name.StartsWith("!VisualStudio"))
					continue;
				object dte;
				runningObjectTable.GetObject(monikers[0], out dte);
				if(findHosting)
				{
					// Unfortunately we must rely on the internal implementation detail that
					// the display name of these VS instances is encoded as "!VisualStudio.DTE.<version>:<PID>"
					int hostingPid = int.Parse(name.Split(':')[1]);
					// Entries for other processes are skipped; the matching one is returned, and
					// the break ends the enumeration.
					if(System.Diagnostics.Process.GetCurrentProcess().Id != hostingPid)
						continue;
					yield return (DTE2)dte;
					break;
				}
				yield return (DTE2)dte;
			}
		}

		[Conditional("ENABLE_LOGGING")]
		private static void Log(string format, params object[] args)
		{
			ForceLog(format, args);
		}

		/// <summary>
		/// Appends the formatted line to VisualStudioInteraction.log under the temp path, opening
		/// and closing the file on every call.
		/// </summary>
		private static void ForceLog(string format, params object[] args)
		{
			using(StreamWriter writer = new StreamWriter(System.IO.Path.GetTempPath() + "\\VisualStudioInteraction.log", true))
				writer.WriteLine(format, args);
		}
	}
}
