/*
 * Writes trace messages to a daily log file on a background thread, rotates that file into
 * compressed archives, and reads logs back. LogMessage only enqueues; the dispatcher thread
 * started by the constructor drains the queue through PersistMessages and WriteMessageToFile, and
 * it is the only code that writes currentLogFile or mostRecentlyWrittenLog after construction. The
 * live file is today.log under a 'logs' folder; on a day change or at the size limit it is zipped
 * into a dated .clog archive and truncated. The static LoadLogFiles methods parse both kinds of
 * file into time-sorted TraceMessage lists.
 */
using RENNOTIX.Tools.Base;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

namespace RENNOTIX.Tools.Trace
{
	public sealed class FileTraceLogger : ITraceLogger, IDisposable
	{
		public const string LOG_DIRECTORY_NAME = "logs";
		public const string LOG_FILE_NAME = "today";
		public const string LOG_FILE_EXTENSION_UNCOMPRESSED = "log";
		public const string LOG_FILE_EXTENSION_COMPRESSED = "clog";
		public const string DATE_FORMAT = "yyyy-MM-dd";
		/// <summary>
		/// 50 MiB, i.e. 52,428,800 bytes; the constructor requires any custom limit to be above 1
		/// MiB (1,048,576 bytes).
		/// </summary>
		public const long DEFAULT_MAX_LOGFILE_SIZE_BYTES = 50 * 1024 * 1024;
		private const string FAILED = "Initiation file logging FAILED: ";

		/// <summary>
		/// The two-argument constructor always overwrites this initializer, and the one-argument
		/// constructor chains to it with the default.
		/// </summary>
		public readonly long MAX_LOGFILE_SIZE_BYTES = DEFAULT_MAX_LOGFILE_SIZE_BYTES;

		/// <summary>
		/// Zero-tick sentinel that LoadSingleLogFile returns when it finds no message timestamp;
		/// ArchiveDailyLogFile reads it as nothing to archive.
		/// </summary>
		private static readonly DateTime INVALID_TIME = new DateTime(0);
		/// <summary>
		/// Archives whose file-name date is more than seven days before today are deleted at
		/// construction; an archive exactly seven days old is kept.
		/// </summary>
		private static readonly TimeSpan STORAGE_DURATION = new TimeSpan(7, 0, 0, 0);

		/// <summary>
		/// FIFO hand-off between any number of LogMessage callers and the single dispatcher thread;
		/// CompleteAdding in Dispose ends the stream.
		/// </summary>
		private readonly BlockingCollection<TraceMessage> messageQueue = new BlockingCollection<TraceMessage>(new ConcurrentQueue<TraceMessage>());
		private readonly string currentLogDirectory;
		private readonly StreamWriter currentLogFile;
		private readonly Thread messageDispatcherThread;
		/// <summary>
		/// Becomes true only after the file is open, any stale content is archived and the
		/// dispatcher is running; while it is false, LogMessage drops every message.
		/// </summary>
		private readonly bool hasBeenInitializedSuccessfully = false;
		/// <summary>
		/// Holds 0 or 1 and is swapped atomically, so repeated or concurrent Dispose calls run the
		/// teardown once.
		/// </summary>
		private int isDisposed = 0;
		/// <summary>
		/// Last written timestamp, used to detect a day change; it starts as today, not as the date
		/// of the last message already in the file.
		/// </summary>
		private DateTime mostRecentlyWrittenLog = DateTime.Today;



		#region Con- and Destructors

		public FileTraceLogger(string logDirectoryAbsolutePath) : this(logDirectoryAbsolutePath, DEFAULT_MAX_LOGFILE_SIZE_BYTES)
		{
			// nothing to do here
		}

		public FileTraceLogger(string logDirectoryAbsolutePath, long maxLogFileSizeBytes)
		{
			G2Debug.AssertHasValue(logDirectoryAbsolutePath);
			G2Debug.Require(maxLogFileSizeBytes > 1024 * 1024); // makes no sense to have less than 1MB. Greater than 1MB has been chosen arbitrarily.

			MAX_LOGFILE_SIZE_BYTES = maxLogFileSizeBytes;

			// The log folder is a 'logs' subfolder of the given path, so a root X gives X\logs.
			currentLogDirectory = GenerateLogDirectoryPath(logDirectoryAbsolutePath);

			var currentLogFileAbsolutePath = GenerateLogFilePathString(currentLogDirectory);

			try
			{
				currentLogFile = CreateLogFileStream(currentLogFileAbsolutePath);
				// Null only when the file path has no directory part.
				if(currentLogFile == null)
				{
					Console.Error.WriteLine(@"Initiation file logging FAILED: Invalid directory path '{0}'", currentLogFileAbsolutePath);
					return;
				}

				// Parses the existing today.log only to learn its last message time; if that is
				// from an earlier day, the content is archived under that date and the file is
				// emptied before new lines are appended. Old archives are pruned on this same
				// call.
				ArchiveDailyLogFile(currentLogDirectory, currentLogFile.BaseStream, LoadSingleLogFile(currentLogFileAbsolutePath));



				// The dispatcher starts only after archiving, so it never writes while the file is
				// being copied and truncated.
				messageDispatcherThread = new Thread(PersistMessages);
				// A background thread does not keep the process alive if the logger is never
				// disposed.
				messageDispatcherThread.IsBackground = true;
				messageDispatcherThread.Start();

				hasBeenInitializedSuccessfully = true;
			}
			catch(UnauthorizedAccessException)
			{
				Console.Error.WriteLine(@"Initiation file logging FAILED: Write-access to ""{0}"" denied. Please make sure the G2 Toolchain is installed to a user-writeable directory.", currentLogDirectory);
			}
			catch(IOException e)
			{
				Console.Error.WriteLine(@"Initiation file logging FAILED: {0}", e.ToString());
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~FileTraceLogger()
		{
			Dispose(false);
		}

		private void Dispose(bool isCalledExplicitly)
		{
			if(Interlocked.Exchange(ref isDisposed, 1) == 1)
			{
				return;
			}

			// close collection and wait for dispatcher to finish
			messageQueue.CompleteAdding();
			// CompleteAdding lets the dispatcher drain the messages still queued and then leave
			// its loop. Joining before the writer is disposed stops it from writing to a closed
			// stream. The thread is null if construction failed before it was created.
			if(messageDispatcherThread != null)
			{
				messageDispatcherThread.Join();
			}

			messageQueue.Dispose();

			if(currentLogFile != null)
			{
				currentLogFile.Dispose();
			}
		}

		/// <summary>
		/// Opens or creates the file for reading and writing, then seeks to its end so new lines
		/// append. FileShare.Read lets LoadLogFiles read the file at the same time. Returns null
		/// when the path has no directory part.
		/// </summary>
		private static StreamWriter CreateLogFileStream(string absoluteFilePath)
		{
			G2Debug.AssertHasValue(absoluteFilePath);
			var directoryPath = Path.GetDirectoryName(absoluteFilePath);
			if(string.IsNullOrEmpty(directoryPath))
			{
				return null;
			}

			Directory.CreateDirectory(directoryPath);
			var fileStream = new FileStream(absoluteFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			var streamWriter = new StreamWriter(fileStream);
			streamWriter.BaseStream.Seek(0, SeekOrigin.End);
			return streamWriter;
		}
		#endregion

		#region ITraceLogger
		public void LogMessage(TraceMessage message)
		{
			if(!hasBeenInitializedSuccessfully)
			{
				return;
			}

			try
			{
				// Add throws InvalidOperationException once Dispose has called CompleteAdding.
				messageQueue.Add(message);
			}
			catch(InvalidOperationException)
			{
				// the logger has been disposed, so the message is dropped
			}
		}
		#endregion ITraceLogger

		#region Log-File Manipulation and Querying

		/// <summary>
		/// Archives the current (uncompressed) daily log file in a compressed zip archive and starts a new file
		/// Additionally, this method performs housekeeping operations
		/// </summary>
		private static void ArchiveDailyLogFile(string logDirectoryAbsolutePath, Stream currentLogFile, DateTime mostRecentLogInFile)
		{
			G2Debug.AssertNotNull(currentLogFile);
			G2Debug.AssertHasValue(logDirectoryAbsolutePath);

			// Pruning runs at every start, even when there is nothing to archive.
			DeleteArchivedLogFiles(logDirectoryAbsolutePath, STORAGE_DURATION);

			// Nothing is archived when the file held no parsable message or its last message is
			// from today.
			if (mostRecentLogInFile == INVALID_TIME || mostRecentLogInFile.Date == DateTime.Today)
			{
				return;
			}

			ArchiveLogFile(logDirectoryAbsolutePath, currentLogFile, mostRecentLogInFile);
		}

		/// <summary>
		/// Archives the current (uncompressed) daily log file in a compressed zip archive and starts a new file
		/// </summary>
		private static void ArchiveLogFile(string logDirectoryAbsolutePath, Stream currentLogFile, DateTime mostRecentLogInFile)
		{
			G2Debug.AssertNotNull(currentLogFile);
			G2Debug.AssertHasValue(logDirectoryAbsolutePath);

			if (!Directory.Exists(logDirectoryAbsolutePath))
			{
				return;
			}

			// Uses the first free <date>_<n>.clog name, so several size-based rotations on one day
			// produce _0, _1 and so on.
			var archiveFilePath = GenerateArchiveFilePathString(logDirectoryAbsolutePath, mostRecentLogInFile);
			try
			{
				using (var archive = ZipFile.Open(archiveFilePath, ZipArchiveMode.Create))
				{
					// The single entry is named after the archive, so D_1.clog holds D_1.log;
					// LoadSingleLogFile looks the entry up by the same rule.
					var archiveEntryName = Path.GetFileNameWithoutExtension(archiveFilePath);
					if (string.IsNullOrEmpty(archiveEntryName))
					{
						return;
					}

					var archiveEntry = archive.CreateEntry(archiveEntryName + "." + LOG_FILE_EXTENSION_UNCOMPRESSED);
					using (var entryStream = archiveEntry.Open())
					{
						// Copies the whole file from its start, wherever the writer left the
						// position.
						currentLogFile.Seek(0, SeekOrigin.Begin);
						currentLogFile.CopyTo(entryStream);
					}
				}
				// The file is truncated only after the archive is closed, and the stream position
				// drops back to 0, so the next WriteLine starts the fresh file. If archiving
				// throws before this point, the file keeps its content and logging continues into
				// it.
				currentLogFile.SetLength(0);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(@"Archiving today's log file FAILED: {0}", e.ToString());
			}
		}

		public static VoidResult DeleteAllArchivedLogFiles(string logDirectoryAbsolutePath)
		{
			G2Debug.AssertHasValue(logDirectoryAbsolutePath);

			// A negative threshold marks every archive with a parsable name date as old: even an
			// archive dated today has age 0, which is greater than -1 s.
			return DeleteArchivedLogFiles(logDirectoryAbsolutePath, TimeSpan.FromSeconds(-1));
		}

		private static VoidResult DeleteArchivedLogFiles(string logDirectoryAbsolutePath, TimeSpan olderThan)
		{
			G2Debug.AssertHasValue(logDirectoryAbsolutePath);

			if(!Directory.Exists(logDirectoryAbsolutePath))
			{
				return Result.Failure("Deleting all Archived Log Files FAILED: \r\nThe directory '{0}' does not exist.", logDirectoryAbsolutePath);
			}

			// Uncompressed .log files other than today.log are removed first.
			DeleteDeprecatedLogFiles(logDirectoryAbsolutePath);

			var errorMessageBuilder = new StringBuilder();

			var archivedLogFiles = Directory.EnumerateFiles(logDirectoryAbsolutePath, "*." + LOG_FILE_EXTENSION_COMPRESSED);
			foreach(var file in archivedLogFiles)
			{
				try
				{
					var logFileName = Path.GetFileNameWithoutExtension(file);
					if(string.IsNullOrEmpty(logFileName))
					{
						errorMessageBuilder.AppendFormat("Deleting file '{0}' FAILED: Could not determine canonical creation date.\r\n", file);
						continue;
					}
					// The date is the part of the name before the first '_', so 'D_3' gives 'D'.
					// With no '_', IndexOf returns -1 and the length becomes 0; the empty string
					// then fails to parse, and the file is reported rather than deleted.
					var fileNameDateStart = logFileName.Substring(0, Math.Max(logFileName.IndexOf('_'), 0));
					DateTime fileNameCanonicalCreationDate;
					var isParsingDateSuccessful = DateTime.TryParse(fileNameDateStart, out fileNameCanonicalCreationDate);
					if(!isParsingDateSuccessful)
					{
						errorMessageBuilder.AppendFormat("Deleting file '{0}' FAILED: Could not determine canonical creation date.\r\n", file);
						continue;
					}

					// Age is counted in whole days from the name date to today. With the seven-day
					// duration, an archive dated 8 days ago is deleted (8 > 7) and one dated 7
					// days ago is kept.
					var fileAge = DateTime.Today - fileNameCanonicalCreationDate.Date;
					if(fileAge > olderThan)
					{
						File.Delete(file);
					}
				}
				catch(Exception e)
				{
					// Failures are collected per file, so one bad file does not stop the rest from
					// being processed.
					errorMessageBuilder.AppendFormat(@"Deleting file '{0}' FAILED: {1}{2}", file, e.ToString(), Environment.NewLine);
				}
			}

			if(errorMessageBuilder.Length != 0)
			{
				// Any collected error makes the whole result a failure, even when other files were
				// deleted.
				return Result.Failure("Deleting all Archived Log Files FAILED: \r\n{0}", errorMessageBuilder.ToString());
			}

			return Result.VoidSuccess();
		}

		private static void DeleteDeprecatedLogFiles(string logDirectoryAbsolutePath)
		{
			G2Debug.AssertHasValue(logDirectoryAbsolutePath);

			if (!Directory.Exists(logDirectoryAbsolutePath))
			{
				return;
			}

			var deprecatedLogFiles = Directory.EnumerateFiles(logDirectoryAbsolutePath, "*." + LOG_FILE_EXTENSION_UNCOMPRESSED);
			foreach (var file in deprecatedLogFiles)
			{
				if (!IsDeprecatedLogFile(file))
				{
					continue;
				}

				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
		}
		#endregion

		#region Loading traces
		public static IEnumerable<TraceMessage> LoadLogFiles(string logDirectoryAbsolutePath, LoadMessageMode messagesToLoad = LoadMessageMode.TODAYS_MESSAGES)
		{
			// Callers pass the same root as the constructor; the 'logs' folder is appended here.
			logDirectoryAbsolutePath = GenerateLogDirectoryPath(logDirectoryAbsolutePath);
			if (!Directory.Exists(logDirectoryAbsolutePath))
			{
				return Enumerable.Empty<TraceMessage>();
			}

			// TODAYS_MESSAGES reads the uncompressed .log files, ARCHIVED_MESSAGES reads the .clog
			// archives, and ALL_MESSAGES reads both.
			var archivedLogFiles = Directory.EnumerateFiles(logDirectoryAbsolutePath, "*." + LOG_FILE_EXTENSION_UNCOMPRESSED);
			var compressedLogFiles = Directory.EnumerateFiles(logDirectoryAbsolutePath, "*." + LOG_FILE_EXTENSION_COMPRESSED);

			IEnumerable<string> logsToLoad;
			switch (messagesToLoad)
			{
				case LoadMessageMode.TODAYS_MESSAGES:
					logsToLoad = archivedLogFiles;
					break;
				case LoadMessageMode.ARCHIVED_MESSAGES:
					logsToLoad = compressedLogFiles;
					break;
				case LoadMessageMode.ALL_MESSAGES:
					logsToLoad = archivedLogFiles.Concat(compressedLogFiles);
					break;
				default:
					TraceSink.PostError("Unhandled message load mode on FileTraceLogger.LoadLogFiles: {0}. Loading only today's messages.", messagesToLoad.ToString());
					logsToLoad = archivedLogFiles;
					break;
			}



			return LoadLogFiles(logsToLoad);
		}

		public static IEnumerable<TraceMessage> LoadLogFiles(IEnumerable<string> logFilePaths)
		{
			// One accumulator is shared by all files; ReadLogsFromStream clears it at the end of
			// each stream, so no partial packet carries into the next file.
			var loadedMessages = new List<TraceMessage>();
			var currentMessageAccumulator = new StringBuilder();

			foreach(var logFile in logFilePaths)
			{
				LoadSingleLogFile(logFile, currentMessageAccumulator, loadedMessages);
			}

			// Files are read in enumeration order, so the merged list is sorted by timestamp
			// afterwards.
			loadedMessages.Sort((a, b) => a.TimeStamp.CompareTo(b.TimeStamp));
			return loadedMessages;
		}

		private static DateTime LoadSingleLogFile(string logFilePath)
		{
			G2Debug.AssertHasValue(logFilePath);

			// The collections here are throwaway; only the returned last timestamp is used.
			return LoadSingleLogFile(logFilePath, new StringBuilder(), new List<TraceMessage>());
		}

		private static DateTime LoadSingleLogFile(string logFilePath, StringBuilder currentMessageAccumulator, ICollection<TraceMessage> loadedMessages)
		{
			G2Debug.AssertHasValue(logFilePath);
			G2Debug.AssertNotNull(currentMessageAccumulator);
			G2Debug.AssertNotNull(loadedMessages);

			if(!File.Exists(logFilePath))
			{
				return INVALID_TIME;
			}

			// The extension decides the format; a file with any other extension returns
			// INVALID_TIME without being read.
			if (logFilePath.EndsWith(LOG_FILE_EXTENSION_COMPRESSED))
			{
				using (var archive = ZipFile.OpenRead(logFilePath))
				{
					var archiveEntryName = Path.GetFileNameWithoutExtension(logFilePath);
					if (string.IsNullOrEmpty(archiveEntryName))
					{
						return INVALID_TIME;
					}
					// Matches ArchiveLogFile's naming: the archive's base name plus '.log'.
					var archiveEntry = archive.GetEntry(Path.GetFileName(archiveEntryName + "." + LOG_FILE_EXTENSION_UNCOMPRESSED));
					using (var entryStream = archiveEntry.Open())
					{
						ReadLogsFromStream(currentMessageAccumulator, loadedMessages, entryStream);
					}
				}
			}
			else if(logFilePath.EndsWith(LOG_FILE_EXTENSION_UNCOMPRESSED))
			{
				// FileShare.ReadWrite is required because the logger's own writer may hold this
				// file open with write access.
				using (var logFileStream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					ReadLogsFromStream(currentMessageAccumulator, loadedMessages, logFileStream);
				}
			}
			else
			{
				return INVALID_TIME;
			}

			// The last parsed message, which is the last one written, supplies the latest time; an
			// empty list yields INVALID_TIME.
			var lastLoadedMessage = loadedMessages.Any() ? loadedMessages.Last() : null;
			if(lastLoadedMessage == null)
			{
				return INVALID_TIME;
			}

			return lastLoadedMessage.TimeStamp;
		}

		private static void ReadLogsFromStream(StringBuilder currentMessageAccumulator, ICollection<TraceMessage> loadedMessages, Stream stream)
		{
			using (var reader = new StreamReader(stream))
			{
				var currentLine = reader.ReadLine();
				while (currentLine != null)
				{
					AppendLogFileLineToStringBuilder(currentMessageAccumulator, currentLine);

					// A line ending with [END] closes a packet, and the accumulated lines are
					// parsed as one message. A parse failure is reported, and the accumulator is
					// cleared either way, so one bad packet does not absorb the next.
					if (currentLine.EndsWith(Parser.END_TAG))
					{
						try
						{
							loadedMessages.Add(Parser.ParseMessage(currentMessageAccumulator.ToString()));
						}
						catch (Exception e)
						{
							Console.Error.WriteLine("Parsing TraceMessage FAILED: {0} - \nMessage:\n{1}", e.ToString(), currentMessageAccumulator);
						}
						finally
						{
							currentMessageAccumulator.Clear();
						}
					}

					currentLine = reader.ReadLine();
				}

				// Text left without a closing [END] is a truncated packet; it is reported and
				// discarded.
				if (currentMessageAccumulator.Length != 0)
				{
					Console.Error.WriteLine("Parsing TraceMessage FAILED: No apropriate end-tag found. - \nMessage:\n{0}", currentMessageAccumulator);
					currentMessageAccumulator.Clear();
				}
			}
		}
		#endregion

		#region Utility

		/// <summary>
		/// Rebuilds the packet in its serialized form: lines are joined by '\n' with no newline
		/// after [END]. For example, the lines [MESSAGE], a and [END] become [MESSAGE], newline, a,
		/// newline, [END].
		/// </summary>
		private static void AppendLogFileLineToStringBuilder(StringBuilder stringBuilder, string logFileLine)
		{
			stringBuilder.Append(logFileLine);
			if (!logFileLine.EndsWith(Parser.END_TAG))
			{
				stringBuilder.Append('\n');
			}
		}

		private static string GenerateLogDirectoryPath(string logDirectoryAbsolutePath)
		{
			G2Debug.AssertNotNull(logDirectoryAbsolutePath);
			// Joins the parts with a backslash, the Windows path separator.
			return string.Format(@"{0}\{1}", logDirectoryAbsolutePath, LOG_DIRECTORY_NAME);
		}

		private static string GenerateLogFilePathString(string logDirectoryAbsolutePath)
		{
			G2Debug.AssertNotNull(logDirectoryAbsolutePath);
			return string.Format(@"{0}\{1}.{2}", logDirectoryAbsolutePath, LOG_FILE_NAME, LOG_FILE_EXTENSION_UNCOMPRESSED);
		}

		private static string GenerateArchiveFilePathString(string logDirectoryAbsolutePath, DateTime mostRecentLogInFile)
		{
			G2Debug.AssertNotNull(logDirectoryAbsolutePath);

			// The counter starts at 0 and increases until the name is free; with D_0.clog and
			// D_1.clog present, the result is D_2.clog.
			uint i = 0;
			string archiveFilePath;
			do
			{
				archiveFilePath = string.Format(@"{0}\{1}_{2}.{3}", logDirectoryAbsolutePath, mostRecentLogInFile.ToString(DATE_FORMAT), i, LOG_FILE_EXTENSION_COMPRESSED);
				i++;
			}
			while (File.Exists(archiveFilePath));

			return archiveFilePath;
		}

		private static bool IsDeprecatedLogFile(string logFileAbsolutePath)
		{
			G2Debug.AssertHasValue(logFileAbsolutePath);

			var logFileName = Path.GetFileName(logFileAbsolutePath);
			G2Debug.AssertHasValue(logFileName);

			// Every .log file except today.log counts as deprecated.
			return logFileName != LOG_FILE_NAME + "." + LOG_FILE_EXTENSION_UNCOMPRESSED;
		}
		#endregion Utility

		#region Log File Access
		private void PersistMessages()
		{
			// Take blocks until a message is available and throws once the collection has been completed and emptied
			while(!messageQueue.IsCompleted)
			{
				try
				{
					var message = messageQueue.Take();
					WriteMessageToFile(message);
				}
				catch(InvalidOperationException)
				{
					break;
				}
			}
		}

		private void WriteMessageToFile(TraceMessage message)
		{
			
			try
			{
				// [date check] If the current message is from a new day --> archive
				// [size check] If we are at the file size limit --> archive
				if (message.TimeStamp.Date != mostRecentlyWrittenLog.Date 
					|| currentLogFile.BaseStream.Length >= MAX_LOGFILE_SIZE_BYTES)
				{
					// The archive is dated by the previous message, not the new one: a message
					// stamped the day after the last write archives the old content under the old
					// date. The size check runs before writing, so a file can exceed the limit by
					// one message before it rotates.
					ArchiveLogFile(currentLogDirectory, currentLogFile.BaseStream, mostRecentlyWrittenLog);
				}

				// Updated after the check, so the next message is compared against this one.
				mostRecentlyWrittenLog = message.TimeStamp;
				
				currentLogFile.WriteLine(message.SerializeToString());
				// Flushing after every message keeps the file current for readers and leaves
				// nothing in the writer's buffer when the file is copied or truncated.
				currentLogFile.Flush();
			}
			catch(IOException e)
			{
				// Only I/O errors are caught; the message is lost, but the dispatcher keeps
				// running.
				Console.Error.WriteLine(@"Logging message {0} to file ""{1}"" FAILED: {2} ", message, ((FileStream)currentLogFile.BaseStream).Name, e.ToString());
			}
		}
		#endregion

		/// <summary>
		/// Selects which files LoadLogFiles reads: the uncompressed current files, the .clog
		/// archives, or both.
		/// </summary>
		public enum LoadMessageMode
		{
			TODAYS_MESSAGES,
			ARCHIVED_MESSAGES,
			ALL_MESSAGES
		}
	}
}
