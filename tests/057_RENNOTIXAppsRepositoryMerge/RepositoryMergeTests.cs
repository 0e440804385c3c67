/*
 * Drives RepositoryMerge.exe as a separate process on repository files written into a fresh temp
 * folder per test, deleted again in TearDown. Repositories come from
 * StorageTests.CreateRepository, are changed in memory and saved under distinct names with Write,
 * so every run compares saved files. Exit codes carry the result: 0 when two files match, 1 when a
 * diff or merge found changes, -1 for wrong arguments and -2 for a file that cannot be read. Every
 * run points SMTP at the loopback address; one test listens on port 25 itself and reads the mail
 * the program sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NUnit.Framework;
using RENNOTIX.Tools.Repository.Core;
using Tests.RepositoryCore;

namespace Tests.RepositoryMerge
{
	/// <summary>RepositoryMerge run as a program on repository files: diff and three-way merge.</summary>
	[TestFixture]
	public class RepositoryMergeTests
	{
		private string temp;
		private readonly Dictionary<string, string> noEnvironment = new Dictionary<string, string>();

		[SetUp]
		public void SetUp()
		{
			temp = Path.Combine(Path.GetTempPath(), "merge-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(temp, true);
		}

		private string Write(string name, Repository repository)
		{
			string path = Path.Combine(temp, name);
			// Fails the test at once if storing does not succeed, so a failed save shows here
			// instead of as a puzzling diff later.
			Assert.IsTrue(Storage.WriteRepository(path, repository, Storage.SerializationSettings.STORAGE).HasSucceeded);
			return path;
		}

		private static int Run(string arguments, out string output)
		{
			// The merge log is mailed to an SMTP server on this machine; none listens, so sending fails and is only traced.
			return ProgramRunner.Run(ProgramRunner.BinPath("RepositoryMerge.exe"), "-ao NonInteractiveMode true -ao smtpoverride 127.0.0.1 " + arguments, null, out output);
		}

		[Test]
		public void DiffAndMergeRepositories()
		{
			Record record;
			var baseRepository = StorageTests.CreateRepository(out record);
			string basePath = Write("BaseRepo", baseRepository);

			// The in-memory repository is changed after BaseRepo was saved, so YoursRepo differs
			// from the base only by this label.
			record.AccessProperty("Label").Payload.Set("Old knife");
			string yoursPath = Write("YoursRepo", baseRepository);

			// Theirs is read back from BaseRepo, not taken from the changed object, so it lacks
			// the label change and only adds the Axe record.
			var theirs = Storage.ReadRepository(basePath).Payload;
			var template = theirs.FindMasterRecord("Weapon");
			theirs.Add(new[] { new Record(template, "Axe", "melee") });
			string theirsPath = Write("TheirsRepo", theirs);

			string output;
			// A file compared with itself gives 0; base against yours gives 1 and prints a
			// CHANGE_PROPERTY entry naming Label.
			Assert.AreEqual(0, Run(string.Format("\"{0}\" \"{0}\"", basePath), out output), output);
			Assert.AreEqual(1, Run(string.Format("\"{0}\" \"{1}\"", basePath, yoursPath), out output), output);
			Assert.That(output, Does.Contain("CHANGE_PROPERTY").And.Contain("Label"));

			string resultPath = Path.Combine(temp, "MergedRepo");
			// Four arguments make a three-way merge of base, yours and theirs into MergedRepo; it
			// still exits 1, and the result must hold both sides' edits: the knife's new label and
			// the added Axe, two records in all.
			Assert.AreEqual(1, Run(string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", basePath, yoursPath, theirsPath, resultPath), out output), output);
			var merged = Storage.ReadRepository(resultPath);
			Assert.IsTrue(merged.HasSucceeded, output);
			Assert.AreEqual(2, merged.Payload.Records.Count);
			Assert.AreEqual("Old knife", merged.Payload.FindRecord(record.ID_).AccessProperty("Label").Payload.ValueAsString().Payload);
			Assert.IsTrue(merged.Payload.Records.Any(r => r.Hint_ == "Axe" && r.MasterRecordType == "Weapon"), output);
		}

		/// <summary>
		/// The delta of a repository that has a record more lists that record's tags, not the type
		/// name of the set that holds them.
		/// </summary>
		[Test]
		public void DiffPrintsTheTagsOfAnAddedRecord()
		{
			Record record;
			var repository = StorageTests.CreateRepository(out record);
			string basePath = Write("BaseRepo", repository);
			repository.Add(new[] { new Record(repository.FindMasterRecord("Weapon"), "Axe", "melee", "two-handed") });
			string changedPath = Write("ChangedRepo", repository);

			string output;
			Assert.AreEqual(1, Run(string.Format("\"{0}\" \"{1}\"", basePath, changedPath), out output), output);
			// The pattern accepts the two tags in either order, as the test does not depend on the
			// order the set lists them in.
			Assert.That(output, Does.Match(@"Tags_ +(melee, two-handed|two-handed, melee)"));
		}

		/// <summary>
		/// Receives one mail on 127.0.0.1:25 with plain SMTP and gives back what the client sent.
		/// </summary>
		private static Task<string> ReceiveOneMail(TcpListener listener)
		{
			// Serves one SMTP client on a pool thread: greets with 220, answers 250 to each
			// command and 354 to DATA, then collects body lines until a lone dot, and stops at
			// QUIT or when the client closes; every line received, commands and body alike, is
			// returned.
			return Task.Run(() =>
			{
				using (var client = listener.AcceptTcpClient())
				using (var stream = client.GetStream())
				{
					// A silent client makes ReadLine throw after 60 s instead of blocking the task
					// forever; the test's own Wait also gives up after 60 s.
					client.ReceiveTimeout = 60000;
					var reader = new System.IO.StreamReader(stream, Encoding.ASCII);
					// SMTP lines end in CRLF, and AutoFlush sends each reply at once, since the
					// client waits for it before its next command.
					var writer = new System.IO.StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
					var received = new StringBuilder();
					writer.WriteLine("220 localhost SMTP stand-in");
					bool inData = false;
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						received.AppendLine(line);
						if (inData)
						{
							if (line == ".")
							{
								inData = false;
								writer.WriteLine("250 OK");
							}
							continue;
						}
						// Commands are matched on their first four letters, case-insensitively, so
						// 'MAIL FROM:' and 'quit' are both handled; lines shorter than four
						// characters are compared whole.
						string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
						if (command == "DATA")
						{
							inData = true;
							writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
						}
						else if (command == "QUIT")
						{
							writer.WriteLine("221 Bye");
							break;
						}
						else
						{
							writer.WriteLine("250 OK");
						}
					}
					return received.ToString();
				}
			});
		}

		[Test]
		public void MailsTheLogToTheSmtpServerOfTheSetting()
		{
			Record record;
			string path = Write("BaseRepo", StorageTests.CreateRepository(out record));
			// Port 25 on loopback must be free and bindable here, otherwise Start throws and the
			// test fails before the program runs.
			var listener = new TcpListener(IPAddress.Loopback, 25);
			listener.Start();
			try
			{
				// The accept is started before the program runs, so its connection finds a
				// listener waiting.
				var mail = ReceiveOneMail(listener);
				string output;
				Assert.AreEqual(0, Run(string.Format("\"{0}\" \"{0}\"", path), out output), output);
				Assert.IsTrue(mail.Wait(60000), output);
				// The recipient address is not passed on the command line; the mail must also
				// carry the run's argument path.
				Assert.That(mail.Result, Does.Contain("RCPT TO:<merge-reports@tools.example>").And.Contain("Arg: " + path).And.Contain("BaseRepo"));
			}
			finally
			{
				listener.Stop();
			}
		}

		[Test]
		public void WrongArgumentsAndUnreadableFilesFail()
		{
			string output;
			// A single file name gives -1; two paths to a file that does not exist give -2.
			Assert.AreEqual(-1, Run("\"only-one-file\"", out output), output);
			Assert.AreEqual(-2, Run(string.Format("\"{0}\" \"{0}\"", Path.Combine(temp, "MissingRepo")), out output), output);
		}
	}
}
