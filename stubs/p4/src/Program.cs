// Stand-in for the Perforce command-line client: "p4 [-p port] [-u user] [-c client] [-ztag]
// command [args...]" runs the command on the local depot stand-in (stubs/P4Depot) and prints its
// messages, its records (always tagged, "... key value") and file contents. Exit code 1 on errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace P4
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string port = null, user = null, client = null;
			int i = 0;
			for (; i < args.Length && args[i].StartsWith("-"); i++)
			{
				switch (args[i])
				{
					case "-p": port = args[++i]; break;
					case "-u": user = args[++i]; break;
					case "-c": client = args[++i]; break;
					case "-ztag": break;
					default:
						Console.Error.WriteLine("Unknown option {0}", args[i]);
						return 1;
				}
			}
			if (i >= args.Length)
			{
				Console.Error.WriteLine("usage: p4 [-p port] [-u user] [-c client] [-ztag] command [args...]");
				return 1;
			}

			P4Depot.CommandResult result;
			try
			{
				result = new P4Depot.Session(port, user, client).Run(args[i], args.Skip(i + 1).ToArray());
			}
			catch (P4Depot.DepotException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			foreach (object item in result.Items)
			{
				var record = item as Dictionary<string, string>;
				var message = item as P4Depot.Message;
				var output = item as P4Depot.Output;
				if (record != null)
				{
					foreach (var pair in record)
						Console.WriteLine("... {0} {1}", pair.Key, pair.Value);
					Console.WriteLine();
				}
				else if (message != null)
				{
					(message.Severity >= P4Depot.Severity.Warn ? Console.Error : Console.Out).WriteLine(message.Text);
				}
				else if (output != null)
				{
					if (output.Binary)
						Console.OpenStandardOutput().Write(output.Data, 0, output.Data.Length);
					else
						Console.Write(Encoding.Default.GetString(output.Data));
				}
			}
			return result.Failed ? 1 : 0;
		}
	}
}
