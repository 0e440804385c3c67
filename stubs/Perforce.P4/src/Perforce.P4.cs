// Replacement for the Perforce .NET API (Perforce.P4): Server, Repository, Connection and Client
// run their commands on the local depot stand-in (stubs/P4Depot).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Perforce.P4
{
	public enum ErrorSeverity
	{
		E_EMPTY = 0,
		E_INFO = 1,
		E_WARN = 2,
		E_FAILED = 3,
		E_FATAL = 4,
	}

	public class P4Exception : Exception
	{
		static P4Exception()
		{
			MinThrowLevel = ErrorSeverity.E_FAILED;
		}

		public P4Exception(ErrorSeverity severity, string message)
			: base(message)
		{
			ErrorLevel = severity;
		}

		/// <summary>Errors of this severity or above are thrown; lower ones are only reported.</summary>
		public static ErrorSeverity MinThrowLevel { get; set; }

		public ErrorSeverity ErrorLevel { get; private set; }
	}

	public enum ConnectionStatus
	{
		Disconnected,
		Connected,
	}

	public enum FileAction
	{
		None,
		Add,
		Edit,
		Delete,
		Branch,
		Integrate,
		MoveAdd,
		MoveDelete,
	}

	public class ServerAddress
	{
		public ServerAddress(string uri)
		{
			Uri = uri;
		}

		public string Uri { get; private set; }

		public override string ToString()
		{
			return Uri;
		}
	}

	public class Server
	{
		public Server(ServerAddress address)
		{
			Address = address;
		}

		public ServerAddress Address { get; private set; }
	}

	public abstract class PathSpec
	{
		protected PathSpec(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public override string ToString()
		{
			return Path;
		}

		public override bool Equals(object obj)
		{
			var other = obj as PathSpec;
			return other != null && other.GetType() == GetType() && other.Path == Path;
		}

		public override int GetHashCode()
		{
			return Path == null ? 0 : Path.GetHashCode();
		}
	}

	public class DepotPath : PathSpec
	{
		public DepotPath(string path)
			: base(path)
		{
		}
	}

	public class ClientPath : PathSpec
	{
		public ClientPath(string path)
			: base(path)
		{
		}
	}

	public class LocalPath : PathSpec
	{
		public LocalPath(string path)
			: base(path)
		{
		}
	}

	public class FileSpec
	{
		public DepotPath DepotPath { get; set; }
		public ClientPath ClientPath { get; set; }
		public LocalPath LocalPath { get; set; }

		internal string Argument
		{
			get
			{
				PathSpec path = (PathSpec)DepotPath ?? (PathSpec)ClientPath ?? LocalPath;
				return path == null ? null : path.Path;
			}
		}

		public override string ToString()
		{
			return Argument;
		}
	}

	public class FileType
	{
		public FileType(string type)
		{
			Type = type;
		}

		public string Type { get; private set; }
	}

	/// <summary>Command flags and their values, passed to p4 as "-flag value".</summary>
	public class Options : Dictionary<string, string>
	{
		internal IEnumerable<string> Arguments
		{
			get
			{
				foreach (var pair in this)
				{
					yield return pair.Key;
					if (!string.IsNullOrEmpty(pair.Value))
					{
						yield return pair.Value;
					}
				}
			}
		}

		protected void SetChange(int changeList)
		{
			if (changeList > 0)
			{
				this["-c"] = changeList.ToString();
			}
		}
	}

	[Flags]
	public enum SyncFilesCmdFlags
	{
		None = 0,
		Force = 1,
		Preview = 2,
	}

	public class SyncFilesCmdOptions : Options
	{
		public SyncFilesCmdOptions(SyncFilesCmdFlags flags, int maxFiles)
		{
			if ((flags & SyncFilesCmdFlags.Force) != 0)
			{
				this["-f"] = null;
			}
			if ((flags & SyncFilesCmdFlags.Preview) != 0)
			{
				this["-n"] = null;
			}
			if (maxFiles > 0)
			{
				this["-m"] = maxFiles.ToString();
			}
		}
	}

	[Flags]
	public enum AddFilesCmdFlags
	{
		None = 0,
	}

	public class AddFilesCmdOptions : Options
	{
		public AddFilesCmdOptions(AddFilesCmdFlags flags, int changeList, FileType fileType)
		{
			SetChange(changeList);
			if (fileType != null)
			{
				this["-t"] = fileType.Type;
			}
		}
	}

	[Flags]
	public enum EditFilesCmdFlags
	{
		None = 0,
	}

	public class EditCmdOptions : Options
	{
		public EditCmdOptions(EditFilesCmdFlags flags, int changeList, FileType fileType)
		{
			SetChange(changeList);
			if (fileType != null)
			{
				this["-t"] = fileType.Type;
			}
		}
	}

	[Flags]
	public enum DeleteFilesCmdFlags
	{
		None = 0,
	}

	public class DeleteFilesCmdOptions : Options
	{
		public DeleteFilesCmdOptions(DeleteFilesCmdFlags flags, int changeList)
		{
			SetChange(changeList);
		}
	}

	[Flags]
	public enum ChangeCmdFlags
	{
		None = 0,
	}

	public enum ChangeListType
	{
		None,
		Public,
		Restricted,
	}

	public class ChangeCmdOptions : Options
	{
		/// <summary>
		/// Both arguments are ignored in this stub, so the options stay empty and the change
		/// command gets no flags from them; the Perforce .NET API turns these flags and the
		/// changelist type into command flags.
		/// </summary>
		public ChangeCmdOptions(ChangeCmdFlags flags, ChangeListType type)
		{
		}
	}

	public class FileMetaData
	{
		public DepotPath DepotPath { get; set; }
		public ClientPath ClientPath { get; set; }
		public FileAction HeadAction { get; set; }
		public FileAction Action { get; set; }
		public int HeadRev { get; set; }
		public int HaveRev { get; set; }
		public int HeadChange { get; set; }
		public int Change { get; set; }
		public string HeadType { get; set; }

		internal static FileAction ParseAction(string action)
		{
			switch (action)
			{
				case "add": return FileAction.Add;
				case "edit": return FileAction.Edit;
				case "delete": return FileAction.Delete;
				case "branch": return FileAction.Branch;
				case "integrate": return FileAction.Integrate;
				case "move/add": return FileAction.MoveAdd;
				case "move/delete": return FileAction.MoveDelete;
				default: return FileAction.None;
			}
		}

		internal static int Number(Dictionary<string, string> record, string key)
		{
			string value;
			int n;
			if (!record.TryGetValue(key, out value))
			{
				return -1;
			}
			if (value == "default")
			{
				return 0;
			}
			return int.TryParse(value, out n) ? n : -1;
		}

		internal static FileMetaData FromFstat(Dictionary<string, string> record)
		{
			string value;
			return new FileMetaData
			{
				DepotPath = new DepotPath(record["depotFile"]),
				ClientPath = record.TryGetValue("clientFile", out value) ? new ClientPath(value) : null,
				HeadAction = ParseAction(record.TryGetValue("headAction", out value) ? value : null),
				Action = ParseAction(record.TryGetValue("action", out value) ? value : null),
				HeadType = record.TryGetValue("headType", out value) ? value : null,
				HeadRev = Number(record, "headRev"),
				HaveRev = Number(record, "haveRev"),
				HeadChange = Number(record, "headChange"),
				Change = Number(record, "change"),
			};
		}
	}

	public class FileSubmitRecord
	{
		public FileAction Action { get; set; }
		public FileSpec File { get; set; }
	}

	public class SubmitResults
	{
		public int ChangeIdAfterSubmit { get; set; }
		public IList<FileSubmitRecord> Files { get; set; }
	}

	public class Changelist
	{
		internal Connection connection;

		public Changelist()
		{
			Files = new List<FileMetaData>();
		}

		public int Id { get; set; }
		public string Description { get; set; }
		public IList<FileMetaData> Files { get; set; }

		public SubmitResults Submit(Options options)
		{
			var args = new List<string>();
			if (options != null)
			{
				args.AddRange(options.Arguments);
			}
			args.Add("-c");
			args.Add(Id.ToString());
			var result = connection.Run("submit", args.ToArray());
			var submitted = new SubmitResults { Files = new List<FileSubmitRecord>() };
			foreach (var record in result.Records)
			{
				if (record.ContainsKey("submittedChange"))
				{
					submitted.ChangeIdAfterSubmit = int.Parse(record["submittedChange"]);
				}
				else if (record.ContainsKey("depotFile"))
				{
					submitted.Files.Add(new FileSubmitRecord
					{
						Action = FileMetaData.ParseAction(record["action"]),
						File = new FileSpec { DepotPath = new DepotPath(record["depotFile"]) },
					});
				}
			}
			return submitted;
		}
	}

	public delegate void P4ErrorDelegate(uint cmdId, int severity, int errorNumber, string data);

	public class Connection
	{
		private readonly Server server;
		private P4Depot.Session session;
		private uint commandId;

		internal Connection(Server server)
		{
			this.server = server;
			Client = new Client(this);
			// No command reads this timeout in this stub, so a command runs however long it takes;
			// the Perforce .NET API stops waiting for a command once the timeout has passed.
			CommandTimeout = TimeSpan.FromSeconds(5);
		}

		public event P4ErrorDelegate ErrorReceived;

		public TimeSpan CommandTimeout { get; set; }
		public string UserName { get; set; }
		public Client Client { get; set; }

		public ConnectionStatus Status
		{
			get { return session == null ? ConnectionStatus.Disconnected : ConnectionStatus.Connected; }
		}

		public bool Connect(Options options)
		{
			try
			{
				session = new P4Depot.Session(server.Address.Uri, UserName, Client.Name);
				return true;
			}
			catch (P4Depot.DepotException e)
			{
				Report(new P4Depot.Message { Severity = P4Depot.Severity.Fatal, Text = e.Message }, false);
				return false;
			}
		}

		public bool Disconnect()
		{
			session = null;
			return true;
		}

		private void Report(P4Depot.Message message, bool mayThrow = true)
		{
			var handler = ErrorReceived;
			if (handler != null)
			{
				handler(commandId, (int)message.Severity, 0, message.Text);
			}
			if (mayThrow && (int)message.Severity >= (int)P4Exception.MinThrowLevel)
			{
				throw new P4Exception((ErrorSeverity)(int)message.Severity, message.Text);
			}
		}

		/// <summary>Runs a command; warnings and errors go to ErrorReceived, and are thrown from
		/// P4Exception.MinThrowLevel on.</summary>
		internal P4Depot.CommandResult Run(string command, params string[] args)
		{
			if (session == null)
			{
				throw new P4Exception(ErrorSeverity.E_FATAL, "Not connected to the Perforce server.");
			}
			commandId++;
			var result = session.Run(command, args);
			foreach (var message in result.Messages.Where(m => m.Severity >= P4Depot.Severity.Warn))
			{
				Report(message);
			}
			return result;
		}

		internal P4Depot.CommandResult SaveForm(P4Depot.Form form)
		{
			var result = session.SaveForm(form);
			foreach (var message in result.Messages.Where(m => m.Severity >= P4Depot.Severity.Warn))
			{
				Report(message);
			}
			return result;
		}

		internal P4Depot.Form FetchForm(string command, params string[] args)
		{
			return session.FetchForm(command, args);
		}
	}

	/// <summary>The client workspace of a connection.</summary>
	public class Client
	{
		private readonly Connection connection;

		internal Client(Connection connection)
		{
			this.connection = connection;
		}

		public string Name { get; set; }

		private IList<FileSpec> RunFiles(string command, IList<FileSpec> files, Options options)
		{
			var args = new List<string>();
			if (options != null)
			{
				args.AddRange(options.Arguments);
			}
			args.AddRange(files.Select(f => f.Argument));
			var result = connection.Run(command, args.ToArray());
			return result.Records.Where(r => r.ContainsKey("depotFile")).Select(r =>
			{
				string clientFile;
				return new FileSpec
				{
					DepotPath = new DepotPath(r["depotFile"]),
					ClientPath = r.TryGetValue("clientFile", out clientFile) && clientFile != null ? new ClientPath(clientFile) : null,
				};
			}).ToList();
		}

		public IList<FileSpec> SyncFiles(IList<FileSpec> files, Options options)
		{
			return RunFiles("sync", files, options);
		}

		public IList<FileSpec> AddFiles(IList<FileSpec> files, Options options)
		{
			return RunFiles("add", files, options);
		}

		public IList<FileSpec> EditFiles(IList<FileSpec> files, Options options)
		{
			return RunFiles("edit", files, options);
		}

		public IList<FileSpec> DeleteFiles(IList<FileSpec> files, Options options)
		{
			return RunFiles("delete", files, options);
		}

		public IList<FileSpec> ReopenFiles(IList<FileSpec> files, Options options)
		{
			return RunFiles("reopen", files, options);
		}
	}

	public class Repository
	{
		public Repository(Server server)
		{
			Server = server;
			Connection = new Connection(server);
		}

		public Server Server { get; private set; }
		public Connection Connection { get; private set; }

		/// <summary>fstat of the files; files the server does not know are left out.</summary>
		public IList<FileMetaData> GetFileMetaData(IList<FileSpec> files, Options options)
		{
			var args = new List<string>();
			if (options != null)
			{
				args.AddRange(options.Arguments);
			}
			args.AddRange(files.Select(f => f.Argument));
			var result = Connection.Run("fstat", args.ToArray());
			return result.Records.Where(r => r.ContainsKey("depotFile")).Select(FileMetaData.FromFstat).ToList();
		}

		public Changelist CreateChangelist(Changelist changelist, Options options)
		{
			// The options argument and the changelist's Files are ignored here: the Files list of
			// the fetched form is dropped, so the new change always starts with no files. The
			// Perforce .NET API sends the whole changelist spec to the server, files included.
			P4Depot.Form form = Connection.FetchForm("change");
			form.Fields["Description"] = changelist.Description ?? "";
			form.Lists.Remove("Files");
			var result = Connection.SaveForm(form);
			Match m = Regex.Match(string.Join("\n", result.Messages.Select(x => x.Text)), @"Change (\d+) created");
			if (!m.Success)
			{
				return null;
			}
			return new Changelist { Id = int.Parse(m.Groups[1].Value), Description = changelist.Description, connection = Connection };
		}

		public Changelist GetChangelist(int id)
		{
			var result = Connection.Run("describe", "-s", id.ToString());
			var record = result.Records.FirstOrDefault();
			if (record == null)
			{
				return null;
			}
			var change = new Changelist { Id = id, Description = record["desc"], connection = Connection };
			for (int i = 0; record.ContainsKey("depotFile" + i); i++)
			{
				change.Files.Add(new FileMetaData
				{
					DepotPath = new DepotPath(record["depotFile" + i]),
					Action = FileMetaData.ParseAction(record["action" + i]),
					HeadType = record["type" + i],
					HeadRev = int.Parse(record["rev" + i]),
					HaveRev = -1,
					HeadChange = id,
					Change = id,
				});
			}
			return change;
		}
	}
}
