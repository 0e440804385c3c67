using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// The application host: splits the command line into plain arguments (Args) and
	/// application options given as "-ao name value", keeps options by section (the "-ao"
	/// ones in section "application"), and starts crash handling and tracing.
	/// </summary>
	public class G2Application
	{
		public const string APPLICATION_SECTION = "application";
		private const string OPTION_SWITCH = "-ao";

		private static G2Application instance;
		private static readonly object instanceLock = new object();

		private readonly Dictionary<string, Dictionary<string, string>> options =
			new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		/// <param name="args">The command line; "-ao name value" triples are taken out as options.</param>
		/// <param name="bugzillaComponent">The component crash reports are filed under.</param>
		/// <param name="isPacker">Whether this process is a resource packer.</param>
		/// <param name="useResourceDB">Whether the process may use the resource database.</param>
		/// <param name="useTraceSink">Whether crash handling and tracing to the TraceSink start.</param>
		public G2Application(string[] args, string bugzillaComponent, bool isPacker = false, bool useResourceDB = true, bool useTraceSink = true)
		{
			var rest = new List<string>();
			args = args ?? new string[0];
			for (int i = 0; i < args.Length; i++)
			{
				if (string.Equals(args[i], OPTION_SWITCH, StringComparison.OrdinalIgnoreCase) && i + 2 < args.Length)
				{
					SetOption(APPLICATION_SECTION, args[i + 1], args[i + 2]);
					i += 2;
				}
				else
				{
					rest.Add(args[i]);
				}
			}

			Args = rest.ToArray();
			BugzillaComponent = bugzillaComponent;
			IsPacker = isPacker;
			UseResourceDB = useResourceDB;
			NonInteractiveMode = GetApplicationOptionBool("NonInteractiveMode", false);

			lock (instanceLock)
				instance = this;

			// The thread that makes the application is the main thread of the operation stacks
			// that crash reports and actions read.
			CurrentOperations.Initialize();

			if (useTraceSink)
			{
				string binPath = BuildPath.Path;
				string appName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
				CrashHandler.Initialize(binPath, appName, NonInteractiveMode, bugzillaComponent);
				TraceSink.Initialize(binPath, NonInteractiveMode);
			}
		}

		/// <summary>
		/// The application made last; without one, an application with no arguments and no
		/// options, made on first use.
		/// </summary>
		public static G2Application Instance
		{
			get
			{
				lock (instanceLock)
				{
					if (instance == null)
						instance = new G2Application();
					return instance;
				}
			}
		}

		private G2Application()
		{
			Args = new string[0];
		}

		internal static bool HasInstance
		{
			get { lock (instanceLock) return instance != null; }
		}

		/// <summary>
		/// True while a designer (not the program) runs the code.
		/// </summary>
		public static bool IsDesignMode
		{
			get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
		}

		/// <summary>
		/// The folder of the platform-specific native dlls below the build folder.
		/// </summary>
		public static string PlatformSpecificDllPath
		{
			get { return Path.Combine(BuildPath.Path, Environment.Is64BitProcess ? "x64" : "x86"); }
		}

		/// <summary>
		/// The command line without the application options.
		/// </summary>
		public string[] Args { get; private set; }

		public string BugzillaComponent { get; private set; }

		public bool IsPacker { get; private set; }

		public bool UseResourceDB { get; private set; }

		/// <summary>
		/// From the option NonInteractiveMode: no dialogs, no waiting for keys.
		/// </summary>
		public bool NonInteractiveMode { get; private set; }

		/// <summary>
		/// The value of an option; empty when it is not set.
		/// </summary>
		public string GetOption(string section, string name)
		{
			lock (options)
			{
				Dictionary<string, string> values;
				string value;
				if (options.TryGetValue(section, out values) && values.TryGetValue(name, out value))
					return value;
				return string.Empty;
			}
		}

		public void SetOption(string section, string name, string value)
		{
			lock (options)
			{
				Dictionary<string, string> values;
				if (!options.TryGetValue(section, out values))
					options[section] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				values[name] = value;
			}
		}

		/// <summary>
		/// The value of an application option; null when it is not set.
		/// </summary>
		public string GetApplicationOption(string name)
		{
			lock (options)
			{
				Dictionary<string, string> values;
				string value;
				if (options.TryGetValue(APPLICATION_SECTION, out values) && values.TryGetValue(name, out value))
					return value;
				return null;
			}
		}

		/// <summary>
		/// "1", "true" and "yes" are true, "0", "false" and "no" false (any case); anything else,
		/// or no option, gives the default.
		/// </summary>
		public bool GetApplicationOptionBool(string name, bool defaultValue)
		{
			string value = GetApplicationOption(name);
			if (value == null)
				return defaultValue;
			switch (value.Trim().ToLowerInvariant())
			{
				case "1":
				case "true":
				case "yes":
					return true;
				case "0":
				case "false":
				case "no":
					return false;
				default:
					return defaultValue;
			}
		}

		/// <summary>
		/// The value of an application option as a whole number; the default when it is not set or
		/// is no number.
		/// </summary>
		public int GetApplicationOptionInt(string name, int defaultValue)
		{
			int value;
			return int.TryParse(GetApplicationOption(name), out value) ? value : defaultValue;
		}

		/// <summary>
		/// Waits for a key before the program ends, unless in non-interactive mode or when the
		/// input is not a console.
		/// </summary>
		public void PauseAtEnd()
		{
			if (NonInteractiveMode || Console.IsInputRedirected)
				return;
			Console.WriteLine("Press any key to continue...");
			Console.ReadKey(true);
		}
	}
}
