using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace RENNOTIX.Apps.RepositoryMerge
{
	/// <summary>
	/// The exit code is zero or one on success and negative on failure, as listed in Results.
	/// </summary>
	internal class Program
	{
		/// <summary>
		/// Messages used by <see cref="Program"/>.
		/// </summary>
		private static class Messages
		{
			/// <summary>
			/// Email address to which messages should be mailed.
			/// </summary>
			public const String EMAIL_TO			= ("merge-reports@tools.example");

			/// <summary>
			/// Generic operation message.
			/// </summary>
			private const String OPERATION			= ("Diffing/Merging Repositories");

			/// <summary>
			/// Failure message prefix.
			/// </summary>
			private const String FAILURE			= (OPERATION + " FAILED: ");

			/// <summary>
			/// Name of this process.
			/// </summary>
			public static readonly String APPLICATION_NAME	= Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

			/// <summary>
			/// Program usage message.
			/// </summary>
			public static readonly String USAGE		= String.Format(FAILURE + "Diffs/Merges Repository files. Usage:" + Environment.NewLine +
																	APPLICATION_NAME + " <path to file A> <path to file B> ... Generates a semantic diff between A and B" + Environment.NewLine +
																	APPLICATION_NAME + " <path to BASE file> <path to YOUR file> <path to THEIR file> <path to the merged result file to be written> ... Creates a file that is the result of THEIRs and YOURs being merged into BASE");
		}

		/// <summary>
		/// Results returned from this executable.
		/// </summary>
		private static class Results
		{
			/// <summary>The two inputs are the same - nothing to do.</summary>
			public const Int32	SUCCESS_NO_CHANGES			= (0);

			/// <summary>Changes were made - something to do.</summary>
			public const Int32	SUCCESS_CHANGES				= (1);

			/// <summary>Too many or too few arguments</summary>
			public const Int32	FAILURE_NUM_ARGUMENTS			= (-1);

			/// <summary>Couldn't read one of the input files.</summary>
			public const Int32	FAILURE_COULD_NOT_LOAD_INPUT	= (-2);

			/// <summary>The merge produced errors.</summary>
			public const Int32	FAILURE_COULD_NOT_MERGE			= (-3);

			/// <summary>Could not write merged result.</summary>
			public const Int32	FAILURE_NO_OUTPUT				= (-4);
		}

		/// <summary>
		/// Entry point of this executable.
		/// </summary>
		/// <param name="args">Application arguments.</param>
		/// <returns>See <see cref="Results"/>.</returns>
		private static Int32 Main(String[] args)
		{
			var app			= new G2Application(args, Messages.APPLICATION_NAME);
			args			= app.Args;
			if(args.Length != 2 && args.Length != 4)
			{
				Console.WriteLine(Messages.USAGE);
				return (Results.FAILURE_NUM_ARGUMENTS);
			}

			// Log to gathered message that will be sent as email. Also, log errors to console and trace sink.
			var gatheredMessages	= new EMailErrorContext() { Subject = Messages.APPLICATION_NAME };
			var log				= new MultipleErrorContexts(	new ConsoleErrorContext(),
																gatheredMessages);
			// log2 adds the trace sink on top of the console and e-mail contexts. In this file
			// only load failures are reported through it.
			var log2				= new MultipleErrorContexts(	new TraceSinkErrorContext(Messages.APPLICATION_NAME),
																log);

			// Stamp the log with the argument passed into this process.
			foreach(var argument in args) log.ReportMessage("Arg: {0}", argument);

			try
			{
				// Load repositories.
				var filePaths		= args.Take(Math.Min(args.Length, 3)).ToArray();
				var loadProc		= LoadRepositories(filePaths);
				if(loadProc.HasFailed)
				{
					// Cannot continue if we can't load one of the files.
					var failures		= loadProc.Information;
					failures.Run(failure => log2.ReportError(failure.ToString()));

					return (Results.FAILURE_COULD_NOT_LOAD_INPUT);
				}
				else
				{
					// Add the loaded files as attachments, so we can debug files that caused an error later.
					foreach(var filePath in filePaths) gatheredMessages.Attachments.Add(new Attachment(filePath));
				}

				// Gather repositories.
				var repositories	= loadProc.Payload.ToList();

				// Execute 2-way diff or 3-way merge.
				var result			= repositories.Count == 2
												? Diff(repositories[0], repositories[1], log)
												: Merge(repositories[0], repositories[1], repositories[2], args[3], log);
				// PauseAtEnd is only reached on a successful diff or merge path. Early returns
				// skip it.
				app.PauseAtEnd();
				return (result);
			}
			finally
			{
				// Send the email reporting what was done here.
				var sendProc		= gatheredMessages.SendGatheredMessages(new MailAddress(Messages.EMAIL_TO).SingleValue());
				if(sendProc.HasFailed) TraceSink.TraceError(Messages.APPLICATION_NAME, sendProc.Information.ToString());
			}
		}

		/// <summary>
		/// Merges 'yours' and 'theirs' but using 'base' as guidance. The result is outputted into the result file.
		/// </summary>
		private static Int32 Merge(Repository baseRepository, Repository yours, Repository theirs, String resultFilePath, IErrorContext log)
		{
			G2Debug.AssertNoneNull(baseRepository, yours, yours, resultFilePath, log);

			var deltaYours			= RepositoryDiff.CalculateDelta(baseRepository, yours);
			var deltaTheirs			= RepositoryDiff.CalculateDelta(baseRepository, theirs);
			var operations			= Tools.Repository.Core.RepositoryMerge.MergeDeltas(deltaYours, deltaTheirs);
			operations.Run(op => log.ReportMessage(op.ToString()));
			
			// The merged operations are applied to the base repository in place, and that same
			// object is then written out as the result.
			var applierProc			= RepositoryOperation.Apply(baseRepository, operations);
			// Each applier message goes to the log at the level of the overall outcome, so on
			// failure every message is reported as an error, including informational ones.
			var logger				= applierProc.HasSucceeded
											? (Action<String>)log.ReportMessage
											: (Action<String>)log.ReportError;
			applierProc.Information.Run(i => logger(i.Information.ToString()));
			if(applierProc.HasFailed)
			{
				// Cannot continue if the merge failed.
				return (Results.FAILURE_COULD_NOT_MERGE);
			}

			// Resolving to a full path makes the success message show the absolute location that
			// was written.
			resultFilePath			= Path.GetFullPath(resultFilePath);
			var writeProc			= Storage.WriteRepository(resultFilePath, baseRepository, Storage.SerializationSettings.STORAGE);
			if(writeProc.HasFailed)
			{
				log.ReportError(writeProc.Information.ToString());
				return (Results.FAILURE_NO_OUTPUT);
			}

			log.ReportMessage("Writing merged file '{0}' SUCCEEDED", resultFilePath);
			// A successful merge always returns SUCCESS_CHANGES, even when the merged file matches
			// the base.
			return (Results.SUCCESS_CHANGES);
		}

		/// <summary>
		/// Two-way diff.
		/// </summary>
		private static Int32 Diff(Repository repositoryA, Repository repositoryB, IErrorContext log)
		{
			G2Debug.AssertNoneNull(repositoryA, repositoryB, log);

			var delta				= RepositoryDiff.CalculateDelta(repositoryA, repositoryB);
			// Without changes, no operations are logged and the exit code is zero.
			if(!delta.HasChanges) return (Results.SUCCESS_NO_CHANGES);

			var operations			= RepositoryOperation.OperationStreamFromDelta(delta);
			operations.Run(op => log.ReportMessage(op.ToString()));

			return (Results.SUCCESS_CHANGES);
		}

		/// <summary>
		/// Attempt to load the given files as repositories. Will report success for each that's loaded and failures for
		/// those that fail. If successful, the loaded repositories are returned. If there are failures, the failure reasons
		/// are returned. Note that this function will try to load all files - even if it has already failed.
		/// </summary>
		private static Result<IEnumerable<Repository>, IEnumerable<DeferredString>> LoadRepositories(params String[] filePaths)
		{
			// ToList forces every file to be read, so each failure is collected rather than
			// stopping at the first invalid one.
			var results			= filePaths.Select(Storage.ReadRepository).ToList();
			var failures		= results.Where(r => r.IsInvalid).Select(failure => failure.Information).ToList();
			// On success, the repositories come back in the same order as the paths, and Main
			// relies on that order to tell base, yours and theirs apart.
			return (!failures.Any())
						? Result.Success<IEnumerable<Repository>, IEnumerable<DeferredString>>(results.Select(r => r.Payload))
						: Result.Failure<IEnumerable<DeferredString>>(failures);
		}
	}
}
