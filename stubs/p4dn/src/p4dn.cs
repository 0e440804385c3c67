// Replacement for the p4dn Perforce client library: ClientApi runs commands on the local depot
// stand-in (stubs/P4Depot) and hands the tagged records, file contents and messages to a ClientUser.
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace p4dn
{
	/// <summary>A message from the server, or the outcome of Init and Final.</summary>
	public class Error
	{
		public enum ErrorSeverity
		{
			E_EMPTY = 0,
			E_INFO = 1,
			E_WARN = 2,
			E_FAILED = 3,
			E_FATAL = 4,
		}

		private readonly Encoding encoding;
		private string text = "";

		public Error(Encoding encoding)
		{
			this.encoding = encoding;
			Severity = ErrorSeverity.E_EMPTY;
		}

		public ErrorSeverity Severity { get; private set; }

		internal void Set(ErrorSeverity severity, string message)
		{
			Severity = severity;
			text = message;
		}

		public bool IsFailed()
		{
			return Severity >= ErrorSeverity.E_FAILED;
		}

		/// <summary>The formatted message text.</summary>
		public string Fmt()
		{
			return text;
		}

		public override string ToString()
		{
			return text;
		}
	}

	/// <summary>Receives what a command outputs; derive and override the parts you need.</summary>
	public class ClientUser
	{
		public virtual void Message(Error err)
		{
		}

		public virtual void OutputStat(Hashtable varList)
		{
		}

		public virtual void OutputText(string data)
		{
		}

		public virtual void OutputBinary(byte[] b)
		{
		}
	}

	/// <summary>A connection to the server named by P4PORT (the depot stand-in's settings).</summary>
	public class ClientApi : IDisposable
	{
		private P4Depot.Session session;
		private string[] argv = new string[0];
		private bool tagged;

		public void Init(Error e)
		{
			try
			{
				session = new P4Depot.Session(null, null, null);
			}
			catch (P4Depot.DepotException ex)
			{
				session = null;
				e.Set(Error.ErrorSeverity.E_FAILED, ex.Message);
			}
		}

		public void SetProtocol(string name, string value)
		{
			if (name == "tag")
			{
				tagged = true;
			}
		}

		public void SetArgv(string[] args)
		{
			argv = args ?? new string[0];
		}

		public void Run(string command, ClientUser ui)
		{
			if (session == null)
			{
				var e = new Error(Encoding.Default);
				e.Set(Error.ErrorSeverity.E_FATAL, "Perforce client error: not connected (Init failed or Final called).");
				ui.Message(e);
				return;
			}
			string[] args = argv;
			argv = new string[0];
			P4Depot.CommandResult result = session.Run(command, args);
			foreach (object item in result.Items)
			{
				var record = item as System.Collections.Generic.Dictionary<string, string>;
				var message = item as P4Depot.Message;
				var output = item as P4Depot.Output;
				if (record != null)
				{
					if (tagged)
					{
						var table = new Hashtable();
						foreach (var pair in record)
						{
							table[pair.Key] = pair.Value;
						}
						ui.OutputStat(table);
					}
				}
				else if (message != null)
				{
					var e = new Error(Encoding.Default);
					e.Set((Error.ErrorSeverity)(int)message.Severity, message.Text);
					ui.Message(e);
				}
				else if (output != null)
				{
					if (output.Binary)
					{
						ui.OutputBinary(output.Data);
					}
					else
					{
						ui.OutputText(Encoding.Default.GetString(output.Data));
					}
				}
			}
		}

		/// <summary>Nonzero once the connection is gone.</summary>
		public int Dropped()
		{
			return session == null ? 1 : 0;
		}

		public void Final(Error e)
		{
			session = null;
		}

		public void Dispose()
		{
			session = null;
		}
	}
}
