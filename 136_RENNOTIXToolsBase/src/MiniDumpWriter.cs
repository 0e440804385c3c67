/*
 * Writes a minidump of the running process to a file through dbghelp's MiniDumpWriteDump. Each
 * overload narrows down to a single target path and hands it on. The first picks the entry
 * assembly's folder, and the second builds a file name from the assembly name, process ID and
 * current time. The last creates the folder, opens the file and makes the native call.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.Base
{
	public static class MiniDumpWriter
	{
		/// <summary>
		/// Flag values for the DumpType argument; they combine bitwise.
		/// </summary>
		internal enum MINIDUMP_TYPE
		{
			MiniDumpNormal = 0,
			MiniDumpWithDataSegs = 1,
			MiniDumpWithFullMemory = 2,
			MiniDumpWithHandleData = 4,
			MiniDumpFilterMemory = 8,
			MiniDumpScanMemory = 16,
			MiniDumpWithUnloadedModules = 32,
			MiniDumpWithIndirectlyReferencedMemory = 64,
			MiniDumpFilterModulePaths = 128,
			MiniDumpWithProcessThreadData = 256,
			MiniDumpWithPrivateReadWriteMemory = 512,
			MiniDumpWithoutOptionalData = 1024,
			MiniDumpWithFullMemoryInfo = 2048,
			MiniDumpWithThreadInfo = 4096,
			MiniDumpWithCodeSegs = 8192
		}

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct MINIDUMP_EXCEPTION_INFORMATION
		{
			public uint ThreadId;

			public IntPtr ExceptionPointers;

			public int ClientPointers;
		}

		[DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", SetLastError = true)]
		private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint ProcessId, IntPtr hFile, int DumpType, ref MiniDumpWriter.MINIDUMP_EXCEPTION_INFORMATION ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId")]
		private static extern uint GetCurrentProcessId();

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
		private static extern uint GetCurrentThreadId();

		public static string WriteToFile(Exception ex = null)
		{
			UriBuilder uriBuilder = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
			// CodeBase is a file URI, so its path is unescaped before the folder is taken, for
			// example %20 back to a space.
			return MiniDumpWriter.WriteToFile(Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path)), null, ex);
		}

		public static string WriteToFile(string dirName, string fileName = null, Exception ex = null)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				// The ffff part adds ten-thousandths of a second, so dumps written within the same
				// second get distinct names.
				fileName = string.Format("{0}-{1}-crash-{2:yyyyMMdd_HHmmss_ffff}.dmp", entryAssembly.GetName().Name, ProcessUtilities.GetCurrentProcessID(), DateTime.Now);
			}
			string text = Path.Combine(dirName, fileName);
			MiniDumpWriter.WriteToFile(text, ex);
			return text;
		}

		public static void WriteToFile(string fileToDump, Exception ex = null)
		{
			string directoryName = Path.GetDirectoryName(fileToDump);
			// An empty folder part means a bare file name in the working folder, so no folder is
			// created in that case.
			if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			using (FileStream fileStream = File.Open(fileToDump, FileMode.OpenOrCreate))
			{
				MiniDumpWriter.MINIDUMP_EXCEPTION_INFORMATION eI = default(MiniDumpWriter.MINIDUMP_EXCEPTION_INFORMATION);
				// The ex object itself is never passed on; it only switches on exception info, and
				// Marshal.GetExceptionPointers supplies the pointers for the exception being
				// handled on this thread. ClientPointers set to 1 marks them as addresses in this
				// process.
				if (ex != null)
				{
					eI.ThreadId = MiniDumpWriter.GetCurrentThreadId();
					eI.ExceptionPointers = Marshal.GetExceptionPointers();
					eI.ClientPointers = 1;
				}
				// 65 is MiniDumpWithDataSegs (1) plus MiniDumpWithIndirectlyReferencedMemory (64)
				// from the enum above.
				int dumpType = 65;
				// With no exception, the zeroed struct is still passed, because the parameter is
				// declared by ref.
				MiniDumpWriter.MiniDumpWriteDump(MiniDumpWriter.GetCurrentProcess(), MiniDumpWriter.GetCurrentProcessId(), fileStream.SafeFileHandle.DangerousGetHandle(), dumpType, ref eI, IntPtr.Zero, IntPtr.Zero);
			}
		}
	}
}
