// Stand-in for the Perforce server (p4d): a connection to the local depot. It runs the p4 commands
// the project's Perforce client libraries send (add, edit, delete, revert, submit, sync, fstat,
// opened, where, print, filelog, changes, describe, change, client, user, lock, unlock, reopen,
// resolve, dirs, diff, integrate, rename) and answers with tagged records and messages as p4d does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace P4Depot
{
	/// <summary>Message severities, numbered as Perforce numbers them.</summary>
	public enum Severity
	{
		Empty = 0,
		Info = 1,
		Warn = 2,
		Failed = 3,
		Fatal = 4,
	}

	public sealed class Message
	{
		public Severity Severity;
		public string Text;

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>File contents that a command (print) outputs.</summary>
	public sealed class Output
	{
		public bool Binary;
		public byte[] Data;
	}

	/// <summary>What a command outputs, in the order it was output: tagged records (dictionaries),
	/// messages and file contents.</summary>
	public sealed class CommandResult
	{
		public readonly List<object> Items = new List<object>();

		public IEnumerable<Dictionary<string, string>> Records { get { return Items.OfType<Dictionary<string, string>>(); } }
		public IEnumerable<Message> Messages { get { return Items.OfType<Message>(); } }
		public IEnumerable<Output> Outputs { get { return Items.OfType<Output>(); } }

		public bool Failed
		{
			get { return Messages.Any(m => m.Severity >= Severity.Failed); }
		}
	}

	/// <summary>A spec form (change, client, user): single-line fields and list fields.</summary>
	public sealed class Form
	{
		public string Command;
		public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
		public readonly Dictionary<string, List<string>> Lists = new Dictionary<string, List<string>>();
	}

	public class DepotException : Exception
	{
		public DepotException(string message)
			: base(message)
		{
		}
	}

	/// <summary>The settings of the stand-in: P4Depot.ini beside this library, overridden by the
	/// environment variables P4PORT, P4ROOT, P4USER and P4CLIENT.</summary>
	public static class Settings
	{
		private static Dictionary<string, string> values;

		public static string Get(string key, string environmentVariable)
		{
			string env = environmentVariable == null ? null : Environment.GetEnvironmentVariable(environmentVariable);
			if (!string.IsNullOrEmpty(env))
			{
				return env;
			}
			if (values == null)
			{
				var read = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string ini = IniPath;
				if (File.Exists(ini))
				{
					foreach (string line in File.ReadAllLines(ini))
					{
						string l = line.Trim();
						int eq = l.IndexOf('=');
						if (l.StartsWith(";") || l.StartsWith("[") || eq < 0)
						{
							continue;
						}
						read[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
					}
				}
				values = read;
			}
			string value;
			return values.TryGetValue(key, out value) && value.Length > 0 ? value : null;
		}

		public static string IniPath
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location), "P4Depot.ini"); }
		}

		public static string Root
		{
			get
			{
				string root = Get("Root", "P4ROOT") ?? "p4depot";
				return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(IniPath), root));
			}
		}
	}

	public sealed class Session
	{
		private readonly string root;

		/// <summary>
		/// Opens the depot for a port. A null or empty value takes the port from the settings; the
		/// host part must name this machine, as there is no other server.
		/// </summary>
		public Session(string port, string user, string client)
		{
			Port = string.IsNullOrEmpty(port) ? (Settings.Get("Port", "P4PORT") ?? "1666") : port;
			if (!IsThisMachine(Port))
			{
				throw new DepotException(string.Format(
					"Connect to server failed; check $P4PORT.\nTCP connect to {0} failed.\nNo Perforce server on that host; the depot stand-in serves this machine only.", Port));
			}
			User = string.IsNullOrEmpty(user) ? (Settings.Get("User", "P4USER") ?? Environment.UserName) : user;
			Client = string.IsNullOrEmpty(client) ? (Settings.Get("Client", "P4CLIENT") ?? User + "_" + Environment.MachineName) : client;
			root = Settings.Root;
		}

		public string Port { get; private set; }
		public string User { get; set; }
		public string Client { get; set; }
		public string Root { get { return root; } }

		private static bool IsThisMachine(string port)
		{
			string p = port;
			int scheme = p.IndexOf("://", StringComparison.Ordinal);
			if (scheme < 0 && p.StartsWith("tcp:"))
			{
				p = p.Substring(4);
			}
			else if (scheme >= 0)
			{
				p = p.Substring(scheme + 3);
			}
			int colon = p.LastIndexOf(':');
			string host = colon < 0 ? (p.All(char.IsDigit) ? "" : p) : p.Substring(0, colon);
			host = host.Trim('[', ']');
			if (host.Length == 0 || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			IPAddress address;
			return IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address);
		}

		public CommandResult Run(string command, params string[] args)
		{
			return DepotState.Update(root, state =>
			{
				var run = new CommandRun(this, state, args ?? new string[0]);
				run.Execute(command);
				return Tuple.Create(run.Modified, run.Result);
			});
		}

		/// <summary>Runs "command -o args" and gives back the spec form.</summary>
		public Form FetchForm(string command, params string[] args)
		{
			return DepotState.Update(root, state =>
			{
				var run = new CommandRun(this, state, args ?? new string[0]);
				Form form = run.FetchForm(command);
				return Tuple.Create(run.Modified, form);
			});
		}

		/// <summary>Runs "command -i" with the form.</summary>
		public CommandResult SaveForm(Form form)
		{
			return DepotState.Update(root, state =>
			{
				var run = new CommandRun(this, state, new string[0]);
				run.SaveForm(form);
				return Tuple.Create(run.Modified, run.Result);
			});
		}

		internal static string ToP4Time(DateTime time)
		{
			return ((long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
		}

		internal static long Now()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}
	}
}
