// Replacement for the P4API (P4.Net) Perforce client library: P4Connection runs commands on the
// local depot stand-in (stubs/P4Depot) and returns record sets and spec forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using P4API.Exceptions;

namespace P4API.Exceptions
{
	public class P4APIExceptions : Exception
	{
		public P4APIExceptions(string message)
			: base(message)
		{
		}
	}

	/// <summary>The server could not be reached.</summary>
	public class PerforceInitializationError : P4APIExceptions
	{
		public PerforceInitializationError(string message)
			: base(message)
		{
		}
	}

	public class InvalidLogin : P4APIExceptions
	{
		public InvalidLogin(string message)
			: base(message)
		{
		}
	}

	/// <summary>A form command the server answered with an error.</summary>
	public class RunException : P4APIExceptions
	{
		public RunException(string message)
			: base(message)
		{
		}
	}
}

namespace P4API
{
	/// <summary>List fields of a record (tags ending in 0, 1, ...); a missing name gives null.</summary>
	public class ArrayFieldDictionary
	{
		internal readonly Dictionary<string, string[]> values = new Dictionary<string, string[]>();

		public string[] this[string key]
		{
			get
			{
				string[] value;
				return values.TryGetValue(key, out value) ? value : null;
			}
			set { values[key] = value; }
		}

		public ICollection<string> Keys
		{
			get { return values.Keys; }
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}
	}

	/// <summary>One tagged record of a command's output.</summary>
	public class P4Record
	{
		private readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		private readonly ArrayFieldDictionary arrayFields = new ArrayFieldDictionary();

		internal P4Record(IDictionary<string, string> tags)
		{
			var lists = new SortedDictionary<string, SortedDictionary<int, string>>();
			foreach (var pair in tags)
			{
				Match m = Regex.Match(pair.Key, @"^(.*\D)(\d+)$");
				if (m.Success)
				{
					SortedDictionary<int, string> list;
					if (!lists.TryGetValue(m.Groups[1].Value, out list))
					{
						lists[m.Groups[1].Value] = list = new SortedDictionary<int, string>();
					}
					list[int.Parse(m.Groups[2].Value)] = pair.Value;
				}
				else
				{
					fields[pair.Key] = pair.Value;
				}
			}
			foreach (var list in lists)
			{
				arrayFields.values[list.Key] = list.Value.Values.ToArray();
			}
		}

		public Dictionary<string, string> Fields
		{
			get { return fields; }
		}

		public ArrayFieldDictionary ArrayFields
		{
			get { return arrayFields; }
		}

		public string this[string key]
		{
			get { return fields[key]; }
		}
	}

	/// <summary>A spec form (change, client, user) that can be edited and saved.</summary>
	public class P4Form : P4Record
	{
		internal readonly string command;

		internal P4Form(P4Depot.Form form)
			: base(form.Fields)
		{
			command = form.Command;
			foreach (var list in form.Lists)
			{
				ArrayFields.values[list.Key] = list.Value.ToArray();
			}
		}

		public new string this[string key]
		{
			get
			{
				string value;
				return Fields.TryGetValue(key, out value) ? value : null;
			}
			set { Fields[key] = value; }
		}

		internal P4Depot.Form ToForm()
		{
			var form = new P4Depot.Form { Command = command };
			foreach (var field in Fields)
			{
				form.Fields[field.Key] = field.Value;
			}
			foreach (string key in ArrayFields.Keys)
			{
				form.Lists[key] = ArrayFields[key].ToList();
			}
			return form;
		}
	}

	/// <summary>Messages of a command without tagged output.</summary>
	public class P4UnParsedRecordSet
	{
		internal readonly List<string> messages = new List<string>();
		internal readonly List<string> warnings = new List<string>();
		internal readonly List<string> errors = new List<string>();

		public string[] Messages { get { return messages.ToArray(); } }
		public string[] Warnings { get { return warnings.ToArray(); } }
		public string[] Errors { get { return errors.ToArray(); } }

		internal void Add(P4Depot.Message message)
		{
			if (message.Severity >= P4Depot.Severity.Failed)
			{
				errors.Add(message.Text);
			}
			else if (message.Severity == P4Depot.Severity.Warn)
			{
				warnings.Add(message.Text);
			}
			else
			{
				messages.Add(message.Text);
			}
		}
	}

	/// <summary>The tagged records and messages of a command.</summary>
	public class P4RecordSet : P4UnParsedRecordSet, IEnumerable<P4Record>
	{
		private readonly List<P4Record> records = new List<P4Record>();

		internal P4RecordSet(P4Depot.CommandResult result)
		{
			foreach (object item in result.Items)
			{
				if (item is Dictionary<string, string>)
				{
					records.Add(new P4Record((Dictionary<string, string>)item));
				}
				else if (item is P4Depot.Message)
				{
					Add((P4Depot.Message)item);
				}
			}
		}

		public P4Record[] Records
		{
			get { return records.ToArray(); }
		}

		public P4Record this[int index]
		{
			get { return records[index]; }
		}

		public IEnumerator<P4Record> GetEnumerator()
		{
			return records.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class P4PendingChangelist
	{
		internal P4PendingChangelist(int number)
		{
			Number = number;
		}

		public int Number { get; private set; }
	}

	/// <summary>A connection to a Perforce server (here: the depot stand-in on this machine).</summary>
	public class P4Connection : IDisposable
	{
		private P4Depot.Session session;

		public string Port { get; set; }
		public string User { get; set; }
		public string Client { get; set; }
		/// <summary>
		/// The password is only stored here and never reaches the depot session, whereas P4.Net
		/// passes it to the server to authenticate.
		/// </summary>
		public string Password { get; set; }

		public void Connect()
		{
			try
			{
				session = new P4Depot.Session(Port, User, Client);
			}
			catch (P4Depot.DepotException e)
			{
				throw new PerforceInitializationError(e.Message);
			}
		}

		/// <summary>The stand-in has no passwords; logging in always succeeds once connected.</summary>
		public void Login(string password)
		{
			Session.Run("login");
		}

		/// <summary>
		/// checkLogin is ignored here, so a connection counts as valid without any login check; in
		/// P4.Net it also asks the server whether the user is logged in.
		/// </summary>
		public bool IsValidConnection(bool checkLogin, bool checkClient)
		{
			try
			{
				var s = session ?? new P4Depot.Session(Port, User, Client);
				if (!checkClient)
				{
					return true;
				}
				// The workspace is made on first use ("info" names its root).
				s.Run("info");
				return s.Run("clients").Records.Any(r => string.Equals(r["client"], s.Client, StringComparison.OrdinalIgnoreCase));
			}
			catch (P4Depot.DepotException)
			{
				return false;
			}
		}

		public void Disconnect()
		{
			session = null;
		}

		public void Dispose()
		{
			Disconnect();
		}

		private P4Depot.Session Session
		{
			get
			{
				if (session == null)
				{
					Connect();
				}
				return session;
			}
		}

		public P4RecordSet Run(string command, params string[] args)
		{
			return new P4RecordSet(Session.Run(command, args));
		}

		public P4Form Fetch_Form(string command, params string[] args)
		{
			P4Depot.Form form = Session.FetchForm(command, args);
			if (form == null)
			{
				throw new RunException(string.Format("{0} -o {1} failed.", command, string.Join(" ", args)));
			}
			return new P4Form(form);
		}

		public P4UnParsedRecordSet Save_Form(P4Form form)
		{
			var result = new P4UnParsedRecordSet();
			foreach (var message in Session.SaveForm(form.ToForm()).Messages)
			{
				result.Add(message);
			}
			if (result.errors.Count > 0)
			{
				throw new RunException(string.Join("\n", result.errors));
			}
			return result;
		}

		public P4PendingChangelist CreatePendingChangelist(string description)
		{
			P4Form form = Fetch_Form("change");
			form["Description"] = description;
			form.ArrayFields.values.Remove("Files");
			var result = Save_Form(form);
			Match m = Regex.Match(string.Join("\n", result.Messages), @"Change (\d+) created");
			return new P4PendingChangelist(int.Parse(m.Groups[1].Value));
		}
	}
}
