// Stands in for the console SDK command-line tools the code runs: the PS4 SDK's Target Manager
// tools (orbis-ctrl.exe, orbis-run.exe) and the Xbox One XDK's tools (xbconnect.exe, xbapp.exe).
// One program; the name it is started under picks the tool. The kits are listed in kits.txt beside
// it ("name address" a line); the processes "running" on them are kept in processes.txt there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ConsoleDevkit
{
	internal static class Program
	{
		private static string folder;

		private static int Main(string[] args)
		{
			string location = Assembly.GetEntryAssembly().Location;
			folder = Path.GetDirectoryName(location);
			string tool = Path.GetFileNameWithoutExtension(location).ToLowerInvariant();
			try
			{
				switch (tool)
				{
					case "orbis-ctrl": return OrbisCtrl(args);
					case "orbis-run": return OrbisRun(args);
					case "xbconnect": return XbConnect(args);
					case "xbapp": return XbApp(args);
					default:
						Console.Error.WriteLine("ERROR: unknown tool '{0}'", tool);
						return -1;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("ERROR: {0}", e.Message);
				return -1;
			}
		}

		private static List<string[]> Kits()
		{
			string path = Path.Combine(folder, "kits.txt");
			if (!File.Exists(path))
				return new List<string[]>();
			return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
				.Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
		}

		private static bool IsKit(string address)
		{
			return Kits().Any(k => k[k.Length - 1] == address);
		}

		// processes.txt: "address pid ppid name path" a line.
		private static List<string[]> Processes()
		{
			string path = Path.Combine(folder, "processes.txt");
			if (!File.Exists(path))
				return new List<string[]>();
			return File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => l.Split(new[] { '\t' })).ToList();
		}

		private static void SaveProcesses(IEnumerable<string[]> processes)
		{
			File.WriteAllLines(Path.Combine(folder, "processes.txt"), processes.Select(p => string.Join("\t", p)).ToArray());
		}

		private static int OrbisCtrl(string[] args)
		{
			string command = args.Length > 0 ? args[0] : string.Empty;
			string address = args.Length > 0 ? args[args.Length - 1] : string.Empty;
			if (command == "list")
			{
				Console.WriteLine("Target Manager Server");
				Console.WriteLine("---------------------");
				foreach (var kit in Kits())
				{
					Console.WriteLine("Host: {0}", kit[kit.Length - 1]);
					Console.WriteLine("Name: {0}", string.Join(" ", kit.Take(kit.Length - 1)));
				}
				return 0;
			}
			if (!IsKit(address))
			{
				Console.WriteLine("ERROR: no kit at '{0}'", address);
				return -1;
			}
			switch (command)
			{
				case "info":
					Console.WriteLine("HostName: {0}", address);
					// The subnet masks are fixed for every kit and the game LAN address just
					// repeats the host address, whereas the Target Manager reports the kit's own
					// network settings.
					Console.WriteLine("  SubnetMask: 255.255.255.0");
					Console.WriteLine("GameLanIpAddress: {0}", address);
					Console.WriteLine("GameLanSubnetMask: 255.255.255.0");
					return 0;
				case "plist":
					Console.WriteLine("Processes on {0}", address);
					foreach (var p in Processes().Where(p => p[0] == address))
					{
						Console.WriteLine("PID: {0}", p[1]);
						Console.WriteLine("PPID: {0}", p[2]);
						Console.WriteLine("Name: {0}", p[3]);
						Console.WriteLine("Path: {0}", p[4]);
						Console.WriteLine("--");
					}
					return 0;
				case "pkill":
					int pid = int.Parse(args[1]);
					var processes = Processes();
					if (processes.RemoveAll(p => p[0] == address && Convert.ToInt32(p[1], 16) == pid) == 0)
					{
						Console.WriteLine("ERROR: no process {0}", pid);
						return -1;
					}
					SaveProcesses(processes);
					return 0;
				case "reboot":
					SaveProcesses(Processes().Where(p => p[0] != address));
					return 0;
				case "fsroot":
					File.WriteAllText(Path.Combine(folder, "fsroot-" + address + ".txt"), args[1]);
					return 0;
				default:
					Console.WriteLine("ERROR: unknown command '{0}'", command);
					return -1;
			}
		}

		// orbis-run /target:<address> /spawn /noDisconnect /elf "<exe>" args...
		private static int OrbisRun(string[] args)
		{
			string address = args.Where(a => a.StartsWith("/target:")).Select(a => a.Substring(8)).FirstOrDefault();
			int elf = Array.IndexOf(args, "/elf");
			if (address == null || !IsKit(address) || elf < 0 || elf + 1 >= args.Length)
			{
				Console.WriteLine("ERROR: bad target or executable");
				return -1;
			}
			string exe = args[elf + 1];
			// Nothing is copied to or started on a kit; the executable is only recorded in
			// processes.txt under the highest PID there plus one (0x41 when the file is empty),
			// whereas orbis-run launches it on the kit.
			var processes = Processes();
			int pid = processes.Select(p => Convert.ToInt32(p[1], 16)).DefaultIfEmpty(0x40).Max() + 1;
			processes.Add(new[] { address, pid.ToString("x8"), "00000001", Path.GetFileName(exe), exe });
			SaveProcesses(processes);
			Console.WriteLine("Spawned {0} as process {1:x8}", exe, pid);
			return 0;
		}

		private static int XbConnect(string[] args)
		{
			if (args.Length > 0 && args[0].Equals("/L", StringComparison.OrdinalIgnoreCase))
			{
				foreach (var kit in Kits())
					Console.WriteLine(string.Join(" ", kit));
				return 0;
			}
			string address = args.Length > 0 ? args[0] : string.Empty;
			if (!IsKit(address))
			{
				Console.WriteLine("ERROR: no kit at '{0}'", address);
				return 1;
			}
			Console.WriteLine("Connected to {0}", address);
			return 0;
		}

		// xbapp launch /x:<address> <app> args... ; xbapp deploy ... /x:<address>
		private static int XbApp(string[] args)
		{
			string address = args.Where(a => a.StartsWith("/x:")).Select(a => a.Substring(3)).FirstOrDefault();
			if (address == null || !IsKit(address))
			{
				Console.WriteLine("ERROR: no kit at '{0}'", address);
				return 1;
			}
			// Nothing is deployed or launched; this only echoes the first argument and the
			// address, whereas xbapp acts on the kit.
			Console.WriteLine("{0} {1} done", args.FirstOrDefault(), address);
			return 0;
		}
	}
}
