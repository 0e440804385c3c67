// Stand-in for the Perforce server (p4d): one command run against the depot state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace P4Depot
{
	internal sealed partial class CommandRun
	{
		private readonly Session session;
		private readonly DepotState state;
		private readonly string[] rawArgs;
		private readonly Dictionary<string, string> options = new Dictionary<string, string>();
		private readonly List<string> args = new List<string>();
		private readonly long now = Session.Now();

		public readonly CommandResult Result = new CommandResult();
		public bool Modified;

		public CommandRun(Session session, DepotState state, string[] args)
		{
			this.session = session;
			this.state = state;
			rawArgs = args;
		}

		private string Client { get { return session.Client; } }
		private string User { get { return session.User; } }

		#region Output

		private void Info(string format, params object[] a)
		{
			Result.Items.Add(new Message { Severity = Severity.Info, Text = a.Length == 0 ? format : string.Format(format, a) });
		}

		private void Warn(string format, params object[] a)
		{
			Result.Items.Add(new Message { Severity = Severity.Warn, Text = a.Length == 0 ? format : string.Format(format, a) });
		}

		private void Fail(string format, params object[] a)
		{
			Result.Items.Add(new Message { Severity = Severity.Failed, Text = a.Length == 0 ? format : string.Format(format, a) });
		}

		private Dictionary<string, string> Record()
		{
			var record = new Dictionary<string, string>();
			Result.Items.Add(record);
			return record;
		}

		#endregion

		#region Arguments

		/// <summary>Splits flags from file arguments; flags named in valueFlags take the next argument.</summary>
		private void ParseArgs(params string[] valueFlags)
		{
			int i = 0;
			for (; i < rawArgs.Length && rawArgs[i].StartsWith("-") && rawArgs[i].Length > 1; i++)
			{
				string flag = rawArgs[i];
				if (valueFlags.Contains(flag) && i + 1 < rawArgs.Length)
				{
					options[flag] = rawArgs[++i];
				}
				else if (flag.Length > 2 && valueFlags.Contains(flag.Substring(0, 2)))
				{
					options[flag.Substring(0, 2)] = flag.Substring(2);
				}
				else
				{
					options[flag] = "";
				}
			}
			args.AddRange(rawArgs.Skip(i));
		}

		private bool Has(string flag)
		{
			return options.ContainsKey(flag);
		}

		private string Opt(string flag)
		{
			string value;
			return options.TryGetValue(flag, out value) ? value : null;
		}

		private int ChangeOption()
		{
			string c = Opt("-c");
			if (c == null || c == "default")
			{
				return 0;
			}
			return int.Parse(c);
		}

		#endregion

		#region Clients and paths

		private ClientState CurrentClient
		{
			get
			{
				ClientState client = state.FindClient(Client);
				// A client that is not known yet is created and saved here on first use, whereas a
				// Perforce server rejects commands from an unknown client until its spec is saved
				// with the client command.
				if (client == null)
				{
					client = NewClient(Client, null);
					state.Clients.Add(client);
					Modified = true;
				}
				return client;
			}
		}

		private ClientState NewClient(string name, ClientState template)
		{
			// With no ClientRoot setting, the new root is the root of the current drive;
			// Perforce's default client form roots a new workspace at the current directory
			// instead.
			string clientRoot = Settings.Get("ClientRoot", null) ?? Path.GetPathRoot(Path.GetFullPath("."));
			var client = new ClientState
			{
				Name = name,
				Owner = User,
				Host = "",
				Root = clientRoot,
				Options = template != null ? template.Options : "noallwrite noclobber nocompress unlocked nomodtime normdir",
				SubmitOptions = template != null ? template.SubmitOptions : "submitunchanged",
				Description = "Created by " + User + ".",
				Update = now,
			};
			if (template != null)
			{
				client.View.AddRange(template.View.Select(line => line.Replace("//" + template.Name + "/", "//" + name + "/")));
			}
			else
			{
				client.View.Add(string.Format("//depot/... //{0}/...", name));
			}
			return client;
		}

		private void TouchUser()
		{
			if (!state.Users.Any(u => u.Name == User))
			{
				state.Users.Add(new UserState { Name = User, Email = User + "@" + Environment.MachineName, FullName = User, Update = now });
			}
			Modified = true;
		}

		private static bool CaseInsensitivePaths
		{
			get { return Path.DirectorySeparatorChar == '\\'; }
		}

		private sealed class ViewLine
		{
			public bool Exclude;
			public string Depot;
			public string ClientSide;
		}

		private static IEnumerable<ViewLine> ParseView(ClientState client)
		{
			foreach (string line in client.View)
			{
				var parts = Regex.Matches(line, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value.Trim('"')).ToList();
				if (parts.Count < 2)
				{
					continue;
				}
				// A leading + is dropped and the line then maps like a plain one, so it replaces
				// earlier matches for the same path; Perforce treats + as an overlay that keeps
				// the earlier mapping as well.
				bool exclude = parts[0].StartsWith("-");
				yield return new ViewLine
				{
					Exclude = exclude,
					Depot = parts[0].TrimStart('-', '+'),
					ClientSide = parts[1],
				};
			}
		}

		/// <summary>Maps a path (or pattern) through one side of a view line onto the other.</summary>
		private static string MapThrough(string path, string from, string to)
		{
			// Only an exact path or a single trailing ... is mapped here; Perforce views also
			// allow * and ... elsewhere in a line, as well as %%n placeholders.
			if (from.EndsWith("..."))
			{
				string prefix = from.Substring(0, from.Length - 3);
				if (path.StartsWith(prefix, StringComparison.Ordinal))
				{
					string rest = path.Substring(prefix.Length);
					return to.EndsWith("...") ? to.Substring(0, to.Length - 3) + rest : null;
				}
				return null;
			}
			return path == from ? to : null;
		}

		/// <summary>Depot path to client syntax; null when the view leaves it out.</summary>
		private string DepotToClient(string depotPath, ClientState client, out bool excluded)
		{
			string result = null;
			excluded = false;
			foreach (var line in ParseView(client))
			{
				string mapped = MapThrough(depotPath, line.Depot, line.ClientSide);
				if (mapped != null)
				{
					result = line.Exclude ? null : mapped;
					excluded = line.Exclude;
				}
			}
			return result;
		}

		private string ClientToDepot(string clientPath, ClientState client, out bool excluded)
		{
			string result = null;
			excluded = false;
			foreach (var line in ParseView(client))
			{
				string mapped = MapThrough(clientPath, line.ClientSide, line.Depot);
				if (mapped != null)
				{
					result = line.Exclude ? null : mapped;
					excluded = line.Exclude;
				}
			}
			return result;
		}

		private static string RootWithSeparator(ClientState client)
		{
			string rootPath = Path.GetFullPath(client.Root);
			return rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? rootPath : rootPath + Path.DirectorySeparatorChar;
		}

		private string ClientToLocal(string clientPath, ClientState client)
		{
			string prefix = "//" + client.Name + "/";
			if (!clientPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			return RootWithSeparator(client) + clientPath.Substring(prefix.Length).Replace('/', Path.DirectorySeparatorChar);
		}

		private string LocalToClient(string localPath, ClientState client)
		{
			string rootPath = RootWithSeparator(client);
			var comparison = CaseInsensitivePaths ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			if (!localPath.StartsWith(rootPath, comparison) && !(localPath + Path.DirectorySeparatorChar).Equals(rootPath, comparison))
			{
				return null;
			}
			string rest = localPath.Length >= rootPath.Length ? localPath.Substring(rootPath.Length) : "";
			return "//" + client.Name + "/" + rest.Replace(Path.DirectorySeparatorChar, '/');
		}

		private string LocalOf(string depotPath)
		{
			bool excluded;
			string clientPath = DepotToClient(depotPath, CurrentClient, out excluded);
			return clientPath == null ? null : ClientToLocal(clientPath, CurrentClient);
		}

		private string ClientSyntaxOf(string depotPath)
		{
			bool excluded;
			return DepotToClient(depotPath, CurrentClient, out excluded);
		}

		/// <summary>Makes a local path (which may end in a wildcard) absolute.</summary>
		private static string FullLocalPath(string path)
		{
			int sep = Math.Max(path.LastIndexOf('/'), path.LastIndexOf(Path.DirectorySeparatorChar));
			string last = path.Substring(sep + 1);
			if (last.Contains("...") || last.Contains("*"))
			{
				string dir = sep < 0 ? "." : path.Substring(0, sep + 1);
				string full = Path.GetFullPath(dir);
				return (full.EndsWith(Path.DirectorySeparatorChar.ToString()) ? full : full + Path.DirectorySeparatorChar) + last;
			}
			return Path.GetFullPath(path);
		}

		#endregion

		#region File specs

		private enum BoundKind
		{
			Rev,
			Change,
			ChangeExact,
			Head,
			Have,
			None,
		}

		private sealed class Bound
		{
			public BoundKind Kind;
			public int N;
		}

		/// <summary>One file argument: the depot pattern it names and its revision range.</summary>
		private sealed class FileArg
		{
			public string Raw;
			public string PathPart;
			public string RevPart = "";
			public string DepotPattern;
			public bool Wild;
			public bool NotInView;
			public bool Local;
			public Bound Low;
			public Bound High;
		}

		private static Bound ParseBound(string text, char defaultPrefix)
		{
			char prefix = defaultPrefix;
			if (text.Length > 0 && (text[0] == '#' || text[0] == '@'))
			{
				prefix = text[0];
				text = text.Substring(1);
			}
			if (prefix == '@' && text.StartsWith("="))
			{
				return new Bound { Kind = BoundKind.ChangeExact, N = int.Parse(text.Substring(1)) };
			}
			switch (text)
			{
				case "head":
					return new Bound { Kind = BoundKind.Head };
				case "have":
					return new Bound { Kind = BoundKind.Have };
				case "none":
				case "0":
					return new Bound { Kind = prefix == '#' ? BoundKind.None : BoundKind.Change, N = 0 };
			}
			// Only numbers and the head, have and none keywords are read here, so a date, label or
			// client name after @ makes int.Parse throw; Perforce accepts those revision
			// specifiers.
			return new Bound { Kind = prefix == '#' ? BoundKind.Rev : BoundKind.Change, N = int.Parse(text) };
		}

		private FileArg ParseFileArg(string raw)
		{
			var arg = new FileArg { Raw = raw };
			int revIndex = raw.IndexOfAny(new[] { '#', '@' });
			arg.PathPart = revIndex < 0 ? raw : raw.Substring(0, revIndex);
			if (revIndex >= 0)
			{
				arg.RevPart = raw.Substring(revIndex);
				string[] range = arg.RevPart.Split(',');
				if (range.Length == 2)
				{
					arg.Low = ParseBound(range[0], '#');
					arg.High = ParseBound(range[1], range[0][0]);
				}
				else
				{
					arg.High = ParseBound(range[0], '#');
					if (arg.High.Kind == BoundKind.ChangeExact)
					{
						arg.Low = arg.High;
					}
				}
			}
			ClientState client = CurrentClient;
			bool excluded;
			string p = arg.PathPart;
			if (p.StartsWith("//" + client.Name + "/", StringComparison.OrdinalIgnoreCase))
			{
				arg.DepotPattern = ClientToDepot(p, client, out excluded);
			}
			else if (p.StartsWith("//"))
			{
				arg.DepotPattern = p;
			}
			else
			{
				arg.Local = true;
				string clientPath = LocalToClient(FullLocalPath(p), client);
				arg.DepotPattern = clientPath == null ? null : ClientToDepot(clientPath, client, out excluded);
			}
			arg.NotInView = arg.DepotPattern == null;
			arg.Wild = arg.DepotPattern != null && (arg.DepotPattern.Contains("...") || arg.DepotPattern.Contains("*"));
			return arg;
		}

		private static Regex PatternRegex(string pattern)
		{
			string regex = Regex.Escape(pattern).Replace(@"\.\.\.", ".*").Replace(@"\*", "[^/]*");
			return new Regex("^" + regex + "$", CaseInsensitivePaths ? RegexOptions.IgnoreCase : RegexOptions.None);
		}

		/// <summary>The depot files an argument names: files with revisions or opened on this client.</summary>
		private List<string> Expand(FileArg arg)
		{
			if (arg.DepotPattern == null)
			{
				return new List<string>();
			}
			var regex = PatternRegex(arg.DepotPattern);
			return state.Files.Select(f => f.DepotPath)
				.Concat(state.Opened.Select(o => o.DepotPath))
				.Distinct()
				.Where(path => regex.IsMatch(path))
				.OrderBy(path => path, StringComparer.Ordinal)
				.ToList();
		}

		private int HaveRev(string depotPath)
		{
			var have = state.FindHave(Client, depotPath);
			return have == null ? 0 : have.Rev;
		}

		private void SetHave(string depotPath, int rev)
		{
			state.Have.RemoveAll(h => h.Client == Client && h.DepotPath == depotPath);
			if (rev > 0)
			{
				state.Have.Add(new HaveState { Client = Client, DepotPath = depotPath, Rev = rev });
			}
			Modified = true;
		}

		private bool UpToHigh(RevisionState r, Bound high, string depotPath)
		{
			if (high == null)
			{
				return true;
			}
			switch (high.Kind)
			{
				case BoundKind.Rev:
					return r.Rev <= high.N;
				case BoundKind.Change:
					return r.Change <= high.N;
				case BoundKind.ChangeExact:
					return r.Change == high.N;
				case BoundKind.Have:
					return r.Rev <= HaveRev(depotPath);
				case BoundKind.None:
					return false;
				default:
					return true;
			}
		}

		private static bool FromLow(RevisionState r, Bound low)
		{
			if (low == null)
			{
				return true;
			}
			switch (low.Kind)
			{
				case BoundKind.Rev:
					return r.Rev >= low.N;
				case BoundKind.Change:
				case BoundKind.ChangeExact:
					return r.Change >= low.N;
				default:
					return true;
			}
		}

		/// <summary>The revision an argument selects for a file (the newest within its bounds).</summary>
		private RevisionState Select(FileState file, FileArg arg)
		{
			if (file == null)
			{
				return null;
			}
			return file.Revisions.LastOrDefault(r => UpToHigh(r, arg.High, file.DepotPath) && FromLow(r, arg.Low));
		}

		private IEnumerable<RevisionState> InRange(FileState file, FileArg arg)
		{
			return file.Revisions.Where(r => UpToHigh(r, arg.High, file.DepotPath) && FromLow(r, arg.Low));
		}

		#endregion

		#region Revision storage

		private string StorePath(string depotPath, int rev)
		{
			return Path.Combine(Path.Combine(session.Root, "files"), depotPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar) + ",v", rev.ToString());
		}

		private byte[] ReadRevision(string depotPath, int rev)
		{
			string path = StorePath(depotPath, rev);
			return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
		}

		private static string Digest(byte[] data)
		{
			using (var md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
			}
		}

		private static string DetectType(byte[] data)
		{
			int n = Math.Min(data.Length, 8000);
			for (int i = 0; i < n; i++)
			{
				if (data[i] == 0)
				{
					return "binary";
				}
			}
			return "text";
		}

		private static void SetWritable(string localPath, bool writable)
		{
			if (File.Exists(localPath))
			{
				new FileInfo(localPath).IsReadOnly = !writable;
			}
		}

		/// <summary>Puts a revision of a file into the workspace (or removes it for a delete).</summary>
		private void WriteWorkspaceFile(string depotPath, RevisionState rev)
		{
			string local = LocalOf(depotPath);
			if (local == null)
			{
				return;
			}
			if (rev == null || rev.Action.EndsWith("delete"))
			{
				if (File.Exists(local))
				{
					SetWritable(local, true);
					File.Delete(local);
				}
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			SetWritable(local, true);
			File.WriteAllBytes(local, ReadRevision(depotPath, rev.Rev));
			SetWritable(local, false);
		}

		#endregion

		public void Execute(string command)
		{
			switch (command)
			{
				case "info": CmdInfo(); break;
				// login ignores any password and always succeeds here, whereas Perforce rejects a
				// login without the user's valid password when one is set.
				case "login": ParseArgs(); Info("User {0} logged in.", User); break;
				case "logout": ParseArgs(); Info("User {0} logged out.", User); break;
				case "where": ParseArgs(); CmdWhere(); break;
				// -T, -F, -m, -e and -O are parsed only so that their values are not taken as file
				// arguments, and CmdFstat applies none of them; Perforce uses them to shape and
				// limit the output.
				case "fstat": ParseArgs("-T", "-F", "-m", "-e", "-O"); CmdFstat(); break;
				// files -m is read but not applied here, so every match is listed, whereas
				// Perforce stops after that many files.
				case "files": ParseArgs("-m"); CmdFiles(); break;
				// opened -m is likewise read but ignored here, so every opened file that matches
				// is listed.
				case "opened": ParseArgs("-c", "-C", "-u", "-m"); CmdOpened(); break;
				case "add": ParseArgs("-c", "-t"); CmdOpen("add"); break;
				case "edit": ParseArgs("-c", "-t"); CmdOpen("edit"); break;
				case "delete": ParseArgs("-c"); CmdOpen("delete"); break;
				case "revert": ParseArgs("-c"); CmdRevert(); break;
				case "submit": ParseArgs("-c", "-d", "-f"); CmdSubmit(); break;
				case "sync": ParseArgs("-m"); CmdSync(); break;
				case "print": ParseArgs("-o"); CmdPrint(); break;
				case "filelog": ParseArgs("-m"); CmdFilelog(); break;
				case "changes":
				case "changelists": ParseArgs("-s", "-m", "-c", "-u"); CmdChanges(); break;
				case "describe": ParseArgs(); CmdDescribe(); break;
				case "change": ParseArgs(); CmdChange(); break;
				case "changelist": ParseArgs(); CmdChange(); break;
				// clients -e and -m are read but not applied, so every client passing the -u
				// filter is listed; Perforce uses them as a name pattern and a count limit.
				case "clients": ParseArgs("-u", "-e", "-m"); CmdClients(); break;
				// users -m is read but ignored here, so every user is listed.
				case "users": ParseArgs("-m"); CmdUsers(); break;
				case "lock": ParseArgs("-c"); CmdLock(true); break;
				case "unlock": ParseArgs("-c"); CmdLock(false); break;
				case "reopen": ParseArgs("-c", "-t"); CmdReopen(); break;
				case "resolve": ParseArgs("-c"); CmdResolve(); break;
				case "dirs": ParseArgs(); CmdDirs(); break;
				case "diff": ParseArgs("-d", "-t"); CmdDiff(); break;
				case "integrate":
				// integrate -b is read, but no branch spec is consulted and the two file arguments
				// alone give the mapping; Perforce maps through the named branch when -b is given.
				case "integ": ParseArgs("-c", "-b"); CmdIntegrate(); break;
				case "rename":
				case "move": ParseArgs("-c", "-t"); CmdMove(); break;
				default:
					Fail("Unknown command.  Try 'p4 help' for info.");
					break;
			}
		}
	}
}
