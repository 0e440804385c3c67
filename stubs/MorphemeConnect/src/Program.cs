// Stands in for Morpheme Connect (morphemeConnect.exe), the animation tool MaxScriptAccess starts as
// "morphemeConnect.exe -nogui -script <file.lua>". It does not run Lua: it checks the script and the
// rig named by ANIMPATH, and records the request (script, rig, trajectory bone) in
// morphemeConnect.log beside itself. Exit code 0 on success, 1 on a bad request.
using System;
using System.IO;

namespace MorphemeConnect
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int scriptIndex = Array.IndexOf(args, "-script");
			string script = scriptIndex >= 0 && scriptIndex + 1 < args.Length ? args[scriptIndex + 1] : null;
			string rig = Environment.GetEnvironmentVariable("ANIMPATH");
			string bone = Environment.GetEnvironmentVariable("TRAJECTORYBONENAME");

			if (Array.IndexOf(args, "-nogui") < 0 || script == null || !File.Exists(script))
			{
				Console.Error.WriteLine("morphemeConnect: expected -nogui -script <existing file>");
				return 1;
			}
			if (string.IsNullOrEmpty(rig) || !File.Exists(rig) || string.IsNullOrEmpty(bone))
			{
				Console.Error.WriteLine("morphemeConnect: ANIMPATH must name a rig file and TRAJECTORYBONENAME a bone");
				return 1;
			}

			// Started by a Windows-style path ("folder\\morphemeConnect.exe"), so the folder is taken
			// from the assembly's location with either separator.
			string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
			string log = Path.Combine(folder, "morphemeConnect.log");
			File.AppendAllText(log, string.Format("script={0}\trig={1}\ttrajectory={2}{3}", script, rig, bone, Environment.NewLine));
			Console.WriteLine("Ran {0} on {1} (trajectory bone {2})", Path.GetFileName(script), rig, bone);
			return 0;
		}
	}
}
