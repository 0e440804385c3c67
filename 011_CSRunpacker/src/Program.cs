/*
 * Command-line tool that loads a resource packer type from an assembly named on the command line
 * and asks it to pack a source resource into a target resource. Main sets up the application, the
 * resource database connect behaviour and a thread-bound dispatcher for remote calls, then hands
 * over to Run. Run splits the arguments into options and positional values, builds the packer and
 * the two resource IDs, and returns the exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using static RENNOTIX.Tools.Resource.ResourceDatabase;

namespace CSRunpacker
{
	class Program
	{
		/// <summary>
		/// An argument starting with '-' or '/' becomes an option keyed by the text before its
		/// first colon, with the rest as the value, so "-mode:a:b" gives key "mode" and value
		/// "a:b". Arguments starting with '@' are dropped, and the others keep their order. A
		/// repeated key keeps its last value.
		/// </summary>
		static Dictionary<string, string> ParseOptions(string[] args, out string[] filteredArgs)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			List<string> temp = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i][0] == '-' || args[i][0] == '/')
				{
					string s = args[i].Substring(1);
					int colonIndex = s.IndexOf(':');
					if (colonIndex == -1)
						options[s] = "";
					else
					{
						string val = s.Substring(colonIndex+1);
						s = s.Substring(0, colonIndex);
						options[s] = val;
					}
				}
				else if (args[i][0] != '@')
					temp.Add(args[i]);
			}
			filteredArgs = temp.ToArray();

			return options;
		}

		/// <summary>
		/// Expects "assemblyFile,typeName" with at least one comma, and anything after a second
		/// comma is ignored. Returns null when the type is missing or does not implement
		/// IResourcePacker.
		/// </summary>
		static IResourcePacker GetPacker(string packerComponent)
		{
			// Split on comma into assembly file and type name
			string[] parts = packerComponent.Split(',');
			string assemblyFile = parts[0];
			string typeName = parts[1];

			Assembly asm = Assembly.Load(AssemblyName.GetAssemblyName(assemblyFile));
			Type type = asm.GetType(typeName);
			if (type == null)
				return null;

			IResourcePacker packer = Activator.CreateInstance(type) as IResourcePacker;

			int thisProcId = Process.GetCurrentProcess().Id;

			return packer;
		}

		static void Usage()
		{
			string exePath = Assembly.GetExecutingAssembly().Location;
			Console.WriteLine("Usage: {0} <packer> <target resource id> <source resource id> [packer-specific options...]", Path.GetFileName(exePath));
		}

		static int Run(G2Application app)
		{
			string[] filteredArgs;
			Dictionary<string, string> options = ParseOptions(app.Args, out filteredArgs);

			// The positional arguments are, in order, the packer, the target ID and the source ID.
			if (filteredArgs.Length < 3)
			{
				Console.WriteLine("Invalid command line arguments.");
				Usage();
				return 1;
			}

			// Arg parsing.
			ConsoleResourcePackerContext context = new ConsoleResourcePackerContext();
			IResourcePacker packer = GetPacker(filteredArgs[0]);
			if (packer == null)
			{
				Console.WriteLine("Packer not found: {0}", filteredArgs[0]);
				return 1;
			}
			ResourceID targetID = new ResourceID(filteredArgs[1]);
			ResourceID srcID = new ResourceID(filteredArgs[2]);

			// The registrar is disposed once PackResource finishes, whether it returns or throws.
			using (new PerThreadAncestorRegistrar(targetID))
			{
				// Pack!
				if (packer.PackResource(context, srcID, targetID, options))
					return 0;
				else
					return 1;
			}
		}

		static int Main(string[] args)
		{
			try
			{
				G2Application app = new G2Application(args, "Code-Core", true);

				// Setup
				if (!app.GetApplicationOptionBool("spawn_resourceserver", false))
					ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.Create;

				// The inner finally runs PauseAtEnd before the outer finally shuts down the
				// resource database.
				try
				{
					// Local message queue so our remote calls don't get processed by something unexpected
					ManualDispatcher queue = new ManualDispatcher(Thread.CurrentThread);
					RemoteCallManager.SetMainDispatcher(queue);

					return Run(app);
				}
				finally
				{
					app.PauseAtEnd();
				}
			}
			finally
			{
				ResourceDatabase.Shutdown();
			}
		}
	}
}
