/*
 * Appends timestamped text lines to a daily log file under BuildPath.Path, one file per calendar
 * day. A named system-wide mutex serializes writers across processes. The format overload builds
 * the text and passes it to the plain overload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using RENNOTIX.Tools.G2Utility;
using JetBrains.Annotations;

namespace RENNOTIX.Base.SourceControl
{
	/// <summary>
	/// Ad-hoc log to a file.
	/// </summary>

	internal static class AdHocFileLog
	{
		private const string LOG_FILE_MUTEX_NAME = @"Global\{60A8944D-0CCA-49be-8257-0FD01051D429}:SourceControlAdHocTraceMutex";

		[StringFormatMethod("format")]
		public static void Trace(string format, params object[] args)
		{
			Trace(string.Format(format, args));
		}

		public static void Trace(string text)
		{
			DateTime now = DateTime.Now;
			string logFileName = String.Format("perforce-source-control-log-{0:yyyy-MM-dd}.txt", now);
			string fileName = Path.Combine(BuildPath.Path, logFileName);

			bool newMutexWasCreated;
			// Asking for initial ownership means a thread that creates the mutex already holds it;
			// only when the name already existed must it wait below.
			using (var mutex = new Mutex(true, LOG_FILE_MUTEX_NAME, out newMutexWasCreated))
			{
				if (!newMutexWasCreated)
				{
					mutex.WaitOne();
				}
				try
				{
					using (FileStream fs = new FileStream(fileName, FileMode.Append))
					{
						byte[] bytes = Encoding.ASCII.GetBytes(string.Format("{0:yyyy-MM-dd hh-mm-ss.fff}: {1}\n", now, text));
						fs.Write(bytes, 0, bytes.Length);
					}
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}
	}
}
