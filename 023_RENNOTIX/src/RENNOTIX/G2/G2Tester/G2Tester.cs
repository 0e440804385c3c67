/*
 * Runs one engine, editor or profiler test, picked by the platform= and testtype= command-line
 * arguments. Main reads key=value arguments from G2Application, lowers platform and test type, and
 * dispatches to one runner method. Each runner gathers its values through a Validate...Arguments
 * helper, its own FindValueOfVarInStrArr lookups, or both, and reports problems with
 * Printer.PrintError. Before it constructs a test object and calls Start, the runner checks
 * Printer.HasErrors. Main does the same check after dispatch returns and turns it into exit code 1
 * or 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using G2Tester;

namespace RENNOTIX.G2.G2Tester
{
  /// <summary>
  /// Has only static members, so nothing is kept between calls here; every runner re-reads what it
  /// needs from the argument array.
  /// </summary>
  class G2Tester
  {
    /// <summary>
    /// Returns the text after the first '=' of the first argument that matches the key, or null
    /// when no argument matches. Every caller treats null as "not given", either by a null or empty
    /// check or because a TryParse of null fails.
    /// </summary>
    private static string FindValueOfVarInStrArr(IEnumerable<string> strArr, string varToFind)
    {
      // The key and each argument are both lowered, so matching ignores case. For example,
      // controllerPath and CONTROLLERPATH= match, and the returned value keeps its original case.
      var varToFindLow = varToFind.ToLower();

      // A match is a substring test, not a prefix test, and the first match in argument order
      // wins. So a lookup of 'executable' would also match 'remote-executable=X', and 'args' would
      // match 'engineargs=X'. The value starts after the first '=' in the argument, so 'args=-a=1'
      // yields '-a=1', and 'args=' yields an empty string rather than null.
      return strArr
        .Where(temp => temp.ToLower().Contains(varToFindLow + "="))
        .Select(temp => temp.Substring(temp.IndexOf('=') + 1))
        .FirstOrDefault();
    }

    /// <summary>
    /// Reads the "scene" argument: an absent one is allowed and becomes an empty resource id.
    /// Returns null, with the error printed, when the value is no valid resource id.
    /// </summary>
    private static ResourceID ParseOptionalSceneArgument(string[] args)
    {
      var sceneArg = FindValueOfVarInStrArr(args, "scene");
      if (sceneArg == null)
      {
        sceneArg = "";
        // A missing scene is reported with PrintLine, unlike the constructor failure below, which
        // uses PrintError.
        Printer.PrintLine("No scene selected");
      }

      // Any exception from the ResourceID constructor is caught, and only its message is printed.
      try
      {
        return new ResourceID(sceneArg);
      }
      catch (Exception ex)
      {
        Printer.PrintError("Exception when trying to create resourceID from scene argument: {0}", ex.Message);
        // Null is the failure signal here. All four callers return at once on null and start no
        // test.
        return null;
      }
    }

    /// <summary>
    /// Fills the outputs for a durango engine or profiler run. The executable argument names a
    /// folder, not a file, and that folder must contain engine.exe. On success directory is the
    /// folder's full name; on any failure directory stays empty and an error has been printed.
    /// </summary>
    private static void ValidateDurangoArguments(string[] args, out String commandLineArguments, out String directory)
    {
      // This is optional and may be null when no args= argument is given. It is assigned first, so
      // it is set even on the early returns below.
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = String.Empty;

      string executable = FindValueOfVarInStrArr(args, "executable");

      // Catches both a missing executable= (null) and an empty one; the error message then shows
      // an empty value.
      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }

      // For example, executable=C:\Build becomes C:\Build\engine.exe, and the DirectoryName below
      // gives C:\Build back again.
      executable = executable + "\\engine.exe";

      if (!File.Exists(executable))
      {
        Printer.PrintError("\"" + executable + "\" was not found. Please specify a valid executable path");
        return;
      }

      var fileInf = new FileInfo(executable);
      directory = fileInf.DirectoryName;
    }

    /// <summary>
    /// Validates a durango sushi run. The optional scene is checked first, then an executable
    /// folder that must hold at least one file whose name ends with the publisher hash. sceneId
    /// stays null, and directory stays empty, on every early return.
    /// </summary>
    private static void ValidateDurangoSushiArguments(string[] args, out String commandLineArguments, out String directory, out ResourceID sceneId)
    {
      sceneId = null;
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = String.Empty;

      // We haven't tested with no scene yet, but I think that it's probably working, so I'll allow it.
      // A missing scene is allowed and becomes an empty resource id. An invalid scene is an error,
      // because the ResourceID constructor throws and ParseOptionalSceneArgument reports that.
      sceneId = ParseOptionalSceneArgument(args);
      // Stops before the executable is looked at, so a bad scene is the only error reported in
      // that case.
      if (sceneId == null)
      {
        return;
      }

      string executable = FindValueOfVarInStrArr(args, "executable");

      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }
      string publisherHash = "zjr0dfhgjwvde";
      // The pattern '*.*' followed by the hash matches only file names that end with that text.
      // Directory.GetFiles throws, rather than returning an empty array, when the folder does not
      // exist.
      var packageFiles = Directory.GetFiles(executable, string.Format("*.*{0}", publisherHash));

      if (packageFiles.Length == 0)
      {
        Printer.PrintError("No packages with publisherHash ({0}) found", publisherHash);
        return;
      }

      // Only the first match is used, and only for its folder. Because GetFiles searches just the
      // top level by default, that folder is the executable folder itself.
      var fileInf = new FileInfo(packageFiles[0]);
      directory = fileInf.DirectoryName;
    }


    /// <summary>
    /// Validates an orbis engine or profiler run. The executable must be a folder holding
    /// engine.elf; timeout, orbisip and coredumpparser are then read. All outputs are given
    /// defaults first, so the early returns leave them empty or 0.
    /// </summary>
    private static void ValidateOrbisArguments(string[] args, out String commandLineArguments, out String directory, out Int32 timeout, out string orbisIp, out string orbisCoreDumpParser)
    {
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = String.Empty;
      timeout = 0;
      orbisIp = String.Empty;
      orbisCoreDumpParser = String.Empty;

      var executable = FindValueOfVarInStrArr(args, "executable");

      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }
      // Same folder convention as ValidateDurangoArguments, except that the binary looked for is
      // engine.elf.
      executable = executable + "\\engine.elf";

      if (!File.Exists(executable))
      {
        Printer.PrintError("\"" + executable + "\" was not found. Please specify a valid executable path");
        return;
      }

      var fileInf = new FileInfo(executable);
      directory = fileInf.DirectoryName;
      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      // timeout= is in seconds. A missing or non-numeric value falls back to
      // G2EngineTestBase.DEFAULT_TIMEOUT, which is already in milliseconds (it is divided by 1000
      // for the message). For example, timeout=90 becomes 90000.
      if (!Int32.TryParse(timeoutStr, out timeout))
      {
        Printer.PrintLine("Timeout not specified. Will use default time out: " + (G2EngineTestBase.DEFAULT_TIMEOUT / 1000) + " seconds");
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }
      // A missing orbisip does not return early, so the coredump parser is still checked and both
      // errors can be printed in one run. The caller's Printer.HasErrors check then stops the
      // test.
      orbisIp = FindValueOfVarInStrArr(args, "orbisip");
      if (orbisIp.IsNullOrEmpty())
      {
        Printer.PrintError("You must specify the IP address where the orbis lives.");
      }

      orbisCoreDumpParser = FindValueOfVarInStrArr(args, "coredumpparser");
      // The parser must be an existing file; a missing argument and a wrong path print the same
      // error.
      if (orbisCoreDumpParser.IsNullOrEmpty() || !File.Exists(orbisCoreDumpParser))
      {
        Printer.PrintError("You need to specify a path to an executable that can parse coredumps");
      }

    }

    /// <summary>
    /// Same checks as ValidateOrbisArguments except for the executable. Here the executable is a
    /// folder that only has to contain at least one file of any name, and directory is taken from
    /// the first file found.
    /// </summary>
    private static void ValidateOrbisSushiArguments(string[] args, out String commandLineArguments, out String directory, out Int32 timeout, out string orbisIp, out string orbisCoreDumpParser)
    {
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = String.Empty;
      timeout = 0;
      orbisIp = String.Empty;
      orbisCoreDumpParser = String.Empty;

      var executable = FindValueOfVarInStrArr(args, "executable");
      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }

      // Throws if the folder does not exist. Only top-level files count, so a folder that holds
      // just subfolders fails the length check below.
      var packages = Directory.GetFiles(executable);

      if (packages.Length < 1)
      {
        Printer.PrintError("Could not find package in executable path");
        return;
      }

      var fileInf = new FileInfo(packages[0]);
      directory = fileInf.DirectoryName;
      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      if (!Int32.TryParse(timeoutStr, out timeout))
      {
        Printer.PrintLine("Timeout not specified. Will use default time out: " + (G2EngineTestBase.DEFAULT_TIMEOUT / 1000) + " seconds");
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }
      orbisIp = FindValueOfVarInStrArr(args, "orbisip");
      if (orbisIp.IsNullOrEmpty())
      {
        Printer.PrintError("You must specify the IP address where the orbis lives.");
      }

      orbisCoreDumpParser = FindValueOfVarInStrArr(args, "coredumpparser");
      if (orbisCoreDumpParser.IsNullOrEmpty() || !File.Exists(orbisCoreDumpParser))
      {
        Printer.PrintError("You need to specify a path to an executable that can parse coredumps");
      }
    }

    /// <summary>
    /// Validates a run on a remote PC. Here directory is the remote-executable value exactly as
    /// given, with no local file-system check, because it names a location on the remote host.
    /// </summary>
    private static void ValidatePcRemoteArguments(string[] args, out String commandLineArguments, out String directory, out string remoteHost, out string username, out string password, out string psexecpath)
    {
      // Every output starts empty, so each one is assigned on the early returns. Later lookups can
      // still set them to null when a key is missing.
      commandLineArguments = password = username = remoteHost = directory = psexecpath = string.Empty;

      commandLineArguments = FindValueOfVarInStrArr(args, "args");

      directory = FindValueOfVarInStrArr(args, "remote-executable");
      if (directory.IsNullOrEmpty())
      {
        Printer.PrintError("remote-executable hasn't been defined!");
        return;
      }

      username = FindValueOfVarInStrArr(args, "username");
      password = FindValueOfVarInStrArr(args, "password");
      // Credentials are optional, so their absence is only noted with PrintLine. Null username or
      // password values are passed on to the test as they are.
      if (username.IsNullOrEmpty() || password.IsNullOrEmpty())
      {
        Printer.PrintLine("No username/password defined - this might be OK if you've set up the remote host accordingly");
      }

      remoteHost = FindValueOfVarInStrArr(args, "remote-host");
      if (remoteHost.IsNullOrEmpty())
      {
        Printer.PrintError("No remote host defined");
        return;
      }

      // This is the last check, so it needs no early return; the caller's Printer.HasErrors check
      // stops the run.
      psexecpath = FindValueOfVarInStrArr(args, "psexecpath");
      if (psexecpath.IsNullOrEmpty())
      {
        Printer.PrintError("psexecpath hasn't been set");
      }
    }

    /// <summary>
    /// Validates the local PC sushi, audio, controller and profiler runs. The scene is optional,
    /// and executable is the path of the binary itself rather than a folder. directory stays empty
    /// unless every check passes.
    /// </summary>
    private static void ValidatePcArguments(string[] args, out String commandLineArguments, out String directory, out ResourceID sceneId)
    {
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = "";
      sceneId = null;

      // We haven't tested with no scene yet, but I think that it's probably working, so I'll allow it.
      // As on the console, an absent scene becomes an empty resource id rather than an error.
      sceneId = ParseOptionalSceneArgument(args);
      if (sceneId == null)
      {
        return;
      }

      string executable = FindValueOfVarInStrArr(args, "executable");

      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }

      // No file name is appended here, unlike the console validators. The file must exist as
      // given, and directory becomes the folder that holds it.
      if (!File.Exists(executable))
      {
        Printer.PrintError("\"" + executable + "\" was not found. Please specify a valid executable path");
        return;
      }

      var fileInf = new FileInfo(executable);
      directory = fileInf.DirectoryName;
    }

    /// <summary>
    /// Validates an editor run. Timeout, noninteractive and runtime are read before anything can
    /// fail, so they are set even when a later check returns early. The scene is required here,
    /// unlike in ParseOptionalSceneArgument, and args must list the editor test cases to run.
    /// </summary>
    private static void ValidateEditorArguments(string[] args, out String commandLineArguments, out String directory, out ResourceID sceneId, out Int32 timeout, out String runTimeFolder, out Boolean suppressCrashDialogue)
    {
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = "";
      sceneId = null;
      suppressCrashDialogue = false;

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      // Same seconds-to-milliseconds rule as the other runners: timeout=60 becomes 60000, and a
      // missing or non-numeric value becomes DEFAULT_TIMEOUT.
      if (!Int32.TryParse(timeoutStr, out timeout))
      {
        Printer.PrintLine("Timeout not defined. Setting to G2Tester Default");
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      var suppCrashDialogStr = FindValueOfVarInStrArr(args, "noninteractive");
      // noninteractive is looked at only when it is given and non-empty; otherwise
      // suppressCrashDialogue stays false and nothing is printed.
      if (!suppCrashDialogStr.IsNullOrEmpty())
      {
        // Boolean.TryParse accepts 'true' or 'false' in any case. A value it cannot parse leaves
        // suppressCrashDialogue false, prints a note, and then also prints the halt message below.
        if (!Boolean.TryParse(suppCrashDialogStr, out suppressCrashDialogue))
        {
          Printer.PrintLine("{0} is not valid input for the noninteractive option", suppCrashDialogStr);
        }

        if (!suppressCrashDialogue)
        {
          Printer.PrintLine("Will halt on fatal crashes.");
        }
      }

      runTimeFolder = FindValueOfVarInStrArr(args, "runtime");

      if (runTimeFolder.IsNullOrEmpty())
      {
        // An empty or missing runtime is normalised to null before it reaches G2EditorTest.
        runTimeFolder = null;
        Printer.PrintLine("No runtime folder defined");
      }

      // A missing scene is an error on this path, and a scene error stops validation before the
      // executable is looked at.
      var sceneArg = FindValueOfVarInStrArr(args, "scene");
      if (sceneArg == null)
      {
        Printer.PrintError("No scene selected");
        return;
      }

      try
      {
        sceneId = new ResourceID(sceneArg);
      }
      catch (Exception ex)
      {
        Printer.PrintError("Exception when trying to create resourceID from scene argument: {0}", ex.Message);
        return;
      }

      string executable = FindValueOfVarInStrArr(args, "executable");

      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }

      if (!File.Exists(executable))
      {
        Printer.PrintError("\"" + executable + "\" was not found. Please specify a valid executable path");
        return;
      }

      var fileInf = new FileInfo(executable);
      directory = fileInf.DirectoryName;

      // For the editor, args is not passed through as engine options alone; it is also read as a
      // comma-separated list of test cases, and at least one is required.
      if (commandLineArguments.IsNullOrEmpty())
      {
        Printer.PrintError("No tests specified. The following cab be used comma seperated: 'play', 'stop', 'reload'.");
        return;
      }

      // check if we were passed stuffs we don't understand
      var templist = commandLineArguments.Split(',');
      // Names are compared exactly, with no trimming or case folding. 'play,stop' passes, but
      // 'play, stop' fails on ' stop', and so does 'Play'. The first unknown name ends validation
      // with an error.
      foreach (var test in templist)
      {
        if (test != "play" && test != "stop" && test != "reload" && test != "restart" && test != "new")
        {
          Printer.PrintError("Did not recognize test case: " + test + " as a valid editor test");
          return;
        }
      }
    }

    /// <summary>
    /// Validates an editor test that drives a console build. It needs a local editor executable, a
    /// console type, a console IP and an existing console build folder. No scene is read, so
    /// sceneId is always null on return.
    /// </summary>
    private static void ValidateEditorConsoleArguments(string[] args, out String commandLineArguments, out String directory, out ResourceID sceneId, out Int32 timeout, out string consoleType, out string consoleIp, out string consoleBuildPath, out string orbisdumpparser)
    {
      commandLineArguments = FindValueOfVarInStrArr(args, "args");
      directory = "";
      sceneId = null;
      consoleType = "";
      consoleIp = "";
      consoleBuildPath = "";
      orbisdumpparser = "";

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      // Timeout is read before anything can fail, so it holds either DEFAULT_TIMEOUT or the given
      // seconds times 1000 even on an early return.
      if (!Int32.TryParse(timeoutStr, out timeout))
      {
        Printer.PrintLine("Timeout not defined. Setting to G2Tester Default");
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      string executable = FindValueOfVarInStrArr(args, "executable");

      if (executable.IsNullOrEmpty())
      {
        Printer.PrintError("Executable argument is invalid ({0})", executable);
        return;
      }

      if (!File.Exists(executable))
      {
        Printer.PrintError("\"" + executable + "\" was not found. Please specify a valid executable path");
        return;
      }

      var fileInf = new FileInfo(executable);
      directory = fileInf.DirectoryName;

      consoleType = FindValueOfVarInStrArr(args, "console");

      // The comparison is case-sensitive after lookup, so only lower-case 'durango' or 'orbis'
      // pass. A missing console= gives null and fails too.
      if (consoleType != "durango" && consoleType != "orbis")
      {
        Printer.PrintError("Console argument is invalid, 'orbis' and 'durango' supported");
        return;
      }

      consoleIp = FindValueOfVarInStrArr(args, "consoleip");
      if (consoleIp.IsNullOrEmpty())
      {
        Printer.PrintError("consoleip was not defined");
        return;
      }

      consoleBuildPath = FindValueOfVarInStrArr(args, "consolebuildpath");
      if (consoleBuildPath.IsNullOrEmpty())
      {
        Printer.PrintError("consolebuildpath was not defined.");
        return;
      }

      // The build path must be an existing folder, not just a non-empty string.
      if (!Directory.Exists(consoleBuildPath))
      {
        Printer.PrintError("consolebuildpath location doesn't seem to be valied");
        return;
      }

      // Only orbis needs a dump parser. For durango, orbisdumpparser keeps its empty default.
      if (consoleType.Equals("orbis"))
      {
        orbisdumpparser = FindValueOfVarInStrArr(args, "orbisdumpparser");
        if (orbisdumpparser.IsNullOrEmpty())
        {
          Printer.PrintError("dump parser for orbis was not defined!");
          return;
        }
        else if (!File.Exists(orbisdumpparser))
        {
          Printer.PrintError("orbis dump parser path seems to be invalid!");
          return;
        }
      }
    }

    /// <summary>
    /// Runs the editor test once validation has printed no error. runtimefolder may be null here,
    /// and the null and two false values in the constructor call are fixed for this path.
    /// </summary>
    private static void EditorTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;
      Int32 timeout;
      string runtimefolder;
      Boolean suppressCrashDialogue;

      ValidateEditorArguments(args, out commandLineArguments, out directory, out sceneId, out timeout, out runtimefolder, out suppressCrashDialogue);

      // Validation never throws for bad input; it only prints errors, so this check is what keeps
      // a test from starting on incomplete outputs.
      if (Printer.HasErrors)
      {
        return;
      }
      G2EditorTest test = new G2EditorTest(commandLineArguments, directory, sceneId, runtimefolder, null, false, false, timeout, suppressCrashDialogue);
      test.Start();
    }

    /// <summary>
    /// Runs an editor test against a console build after ValidateEditorConsoleArguments. The
    /// console type, IP, build path and dump parser are passed straight through to
    /// G2EditorConsoleTest.
    /// </summary>
    private static void EditorConsoleTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;
      Int32 timeout;
      string consoleType;
      string consoleIp;
      string consoleBuildPath;
      string orbisdumpparser;

      ValidateEditorConsoleArguments(args, out commandLineArguments, out directory, out sceneId, out timeout, out consoleType, out consoleIp, out consoleBuildPath, out orbisdumpparser);

      if (Printer.HasErrors)
      {
        return;
      }
      // These weren't defined in the ValidateEditorConsoleArguments so we have to send in defualts
      G2EditorConsoleTest test = new G2EditorConsoleTest(commandLineArguments, directory, sceneId, "", null, false, false, timeout, consoleType, consoleIp, consoleBuildPath, orbisdumpparser);
      test.Start();
    }

    /// <summary>
    /// Runs an engine test on a remote PC. Beyond the shared remote validation, it needs buildid as
    /// a non-zero unsigned number. testrendering is on only for the exact lower-case text 'true'.
    /// </summary>
    private static void PCRemoteEngineTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      string remoteHost;
      string username;
      string password;
      string psexecpath;

      ValidatePcRemoteArguments(args, out commandLineArguments, out directory, out remoteHost, out username, out password, out psexecpath);

      if (Printer.HasErrors)
      {
        return;
      }

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");
      uint buildId;
      // Both a non-numeric value and buildid=0 are rejected here. The local runners accept 0.
      if (!uint.TryParse(buildIdStr, out buildId) || (buildId == 0))
      {
        Printer.PrintError("No build ID provided");
        return;
      }

      var testrenderingStr = FindValueOfVarInStrArr(args, "testrendering");
      var testRendering = testrenderingStr == "true";

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      // On this path a timeout of 0 also means the default, whereas the local runners pass
      // timeout=0 through as 0 ms.
      if (!int.TryParse(timeoutStr, out timeout) || (timeout == 0))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
        Printer.PrintLine("No timeout defined - will use default ({0}s)", timeout / 1000);
      }
      else
      {
        timeout = timeout * 1000;
      }

      // Arguments are positional. The two nulls and the two false values are fixed on this path,
      // and directory is the remote executable location from validation.
      var remoteTest = new G2RemoteTest(commandLineArguments, directory, null, null, buildId,
        false, false, testRendering, remoteHost, psexecpath, username, password, timeout);
      remoteTest.Start();
    }

    /// <summary>
    /// Reads the same arguments with the same rules as PCRemoteEngineTest; only the constructed
    /// test type, G2RemotePerformanceTest, differs. A change to the argument rules in one method
    /// therefore has to be repeated in the other to keep them alike.
    /// </summary>
    private static void PCRemoteEnginePerformanceTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      string remoteHost;
      string username;
      string password;
      string psexecpath;

      ValidatePcRemoteArguments(args, out commandLineArguments, out directory, out remoteHost, out username, out password, out psexecpath);

      if (Printer.HasErrors)
      {
        return;
      }

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");
      uint buildId;
      if (!uint.TryParse(buildIdStr, out buildId) || (buildId == 0))
      {
        Printer.PrintError("No build ID provided");
        return;
      }

      var testrenderingStr = FindValueOfVarInStrArr(args, "testrendering");
      var testRendering = testrenderingStr == "true";

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      if (!int.TryParse(timeoutStr, out timeout) || (timeout == 0))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
        Printer.PrintLine("No timeout defined - will use default ({0}s)", timeout / 1000);
      }
      else
      {
        timeout = timeout * 1000;
      }

      var remoteTest = new G2RemotePerformanceTest(commandLineArguments, directory, null, null, buildId,
        false, false, testRendering, remoteHost, psexecpath, username, password, timeout);
      remoteTest.Start();
    }

    /// <summary>
    /// Runs the orbis engine test. cyclecheckpoints is on only for the exact text 'true'. runtime
    /// may be null and is passed straight through, and the build id is fixed at 0.
    /// </summary>
    private static void OrbisStandaloneTest(string[] args)
    {

      string commandLineArguments;
      string directory;
      Int32 timeout;
      string orbisip;
      string orbisCoreDumpParser;
      ValidateOrbisArguments(args, out commandLineArguments, out directory, out timeout,out orbisip, out orbisCoreDumpParser);

      if (Printer.HasErrors)
      {
        return;
      }

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var testRenderingStr = FindValueOfVarInStrArr(args, "testrendering");

      var runTime = FindValueOfVarInStrArr(args, "runtime");

      G2OrbisTester test = new G2OrbisTester(commandLineArguments, directory, null, runTime, 
                                            0, false, shouldCycleCheckpoints, timeout,
                                            orbisip,
                                            orbisCoreDumpParser);
      test.Start();
    }

    /// <summary>
    /// Takes the same inputs as OrbisStandaloneTest, read the same way, and hands them to
    /// G2OrbisProfiler.
    /// </summary>
    private static void OrbisProfilerTest(string[] args)
    {

      string commandLineArguments;
      string directory;
      Int32 timeout;
      string orbisip;
      string orbisCoreDumpParser;
      ValidateOrbisArguments(args, out commandLineArguments, out directory, out timeout, out orbisip, out orbisCoreDumpParser);

      if (Printer.HasErrors)
      {
        return;
      }

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var runTime = FindValueOfVarInStrArr(args, "runtime");

      G2OrbisProfiler test = new G2OrbisProfiler(commandLineArguments, directory, null, runTime,
                                            0, false, shouldCycleCheckpoints, timeout,
                                            orbisip,
                                            orbisCoreDumpParser);
      test.Start();
    }

    /// <summary>
    /// Runs the orbis sushi test. Validation differs from OrbisStandaloneTest only in how the
    /// executable folder is checked, and this path adds the deploy flag.
    /// </summary>
    private static void OrbisSushiTest(string[] args)
    {

      string commandLineArguments;
      string directory;
      Int32 timeout;
      string orbisip;
      string orbisCoreDumpParser;
      ValidateOrbisSushiArguments(args, out commandLineArguments, out directory, out timeout, out orbisip, out orbisCoreDumpParser);

      if (Printer.HasErrors)
      {
        return;
      }

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var runTime = FindValueOfVarInStrArr(args, "runtime");

      // deploy is the only flag in this file compared case-insensitively ('True' counts). The ??
      // keeps ToLowerInvariant from being called on null when deploy= is absent.
      var deploy = (FindValueOfVarInStrArr(args, "deploy") ?? "").ToLowerInvariant() == "true";

      G2EngineSushiTestOrbis test = new G2EngineSushiTestOrbis(commandLineArguments, directory, null, runTime,
                                            0, false, shouldCycleCheckpoints, timeout,
                                            orbisip,
                                            orbisCoreDumpParser,
                                            deploy);
      test.Start();
    }

    /// <summary>
    /// Runs the durango engine test. buildid must parse as an unsigned number, but 0 is accepted. A
    /// missing buildid (null) fails TryParse and stops the run with an error.
    /// </summary>
    private static void DurangoStandaloneTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      Int32 timeout;

      ValidateDurangoArguments(args, out commandLineArguments, out directory);

      if (Printer.HasErrors)
      {
        return;
      }

      var memoryTrackerStr = FindValueOfVarInStrArr(args, "memorytracker");

      var memoryTracker = memoryTrackerStr == "true";

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");

      uint buildId;

      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      var testRenderingStr = FindValueOfVarInStrArr(args, "testrendering");

      var testRendering = testRenderingStr == "true";

      var runTime = FindValueOfVarInStrArr(args, "runtime");

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");

      // Unlike the orbis validators, this fallback to DEFAULT_TIMEOUT prints nothing.
      if (!int.TryParse(timeoutStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      // xboneip is required, and it is checked only after the other values have been read, so an
      // earlier buildid error hides it.
      var orbisip = FindValueOfVarInStrArr(args, "xboneip");
      if (orbisip.IsNullOrEmpty())
      {
        Printer.PrintError("You must specify the IP address where the XBone lives.");
        return;
      }

      G2EngineDurangoTest test = new G2EngineDurangoTest(commandLineArguments, directory, null, runTime,
                                            buildId, memoryTracker, shouldCycleCheckpoints, testRendering,
                                            orbisip,
                                            timeout);
      test.Start();
    }

    /// <summary>
    /// Runs the durango profiler. It reads timeout and xboneip after validation, then the optional
    /// scene last, so an invalid scene surfaces only once everything else has passed. No build id
    /// is read; the fixed null and false arguments cover the rest.
    /// </summary>
    private static void DurangoProfiler(string[] args)
    {
      string commandLineArguments;
      string directory;
      Int32 timeout;

      ValidateDurangoArguments(args, out commandLineArguments, out directory);

      if (Printer.HasErrors)
      {
        return;
      }

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      if (!int.TryParse(timeoutStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      var orbisip = FindValueOfVarInStrArr(args, "xboneip");
      if (orbisip.IsNullOrEmpty())
      {
        Printer.PrintError("You must specify the IP address where the XBone lives.");
        return;
      }

      ResourceID sceneId = ParseOptionalSceneArgument(args);
      if (sceneId == null)
      {
        return;
      }

      var profiler = new G2DurangoMicroProfiler(commandLineArguments, directory, sceneId, null, null, false, false, false,
                                                orbisip, timeout);
      profiler.Start();
    }

    /// <summary>
    /// Runs the durango sushi test. The scene comes from ValidateDurangoSushiArguments; buildid,
    /// runtime, timeout and xboneip are read here. The three false arguments are fixed.
    /// </summary>
    private static void DurangoSushiTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;

      ValidateDurangoSushiArguments(args, out commandLineArguments, out directory, out sceneId);

      if (Printer.HasErrors)
      {
        return;
      }

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");
      uint buildId;
      // Any unsigned number, 0 included, is accepted. A missing buildid fails TryParse and stops
      // the run.
      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      var runTime = FindValueOfVarInStrArr(args, "runtime");

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      if (!int.TryParse(timeoutStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout*1000;
      }

      var orbisip = FindValueOfVarInStrArr(args, "xboneip");
      if (orbisip.IsNullOrEmpty())
      {
        Printer.PrintError("You must specify the IP address where the XBone lives.");
        return;
      }

      G2EngineSushiTestDurango test = new G2EngineSushiTestDurango(
        commandLineArguments,
        directory,
        sceneId,
        runTime,
        buildId,
        false,
        false,
        false,
        orbisip,
        timeout);
      test.Start();
    }

    /// <summary>
    /// Runs the local PC engine test with its own checks instead of a Validate helper. The
    /// executable must be an existing file, and engine options come from engineargs= rather than
    /// args=. The scene is parsed last, so its error appears only after the other values have
    /// passed.
    /// </summary>
    private static void PcStandaloneTest(string[] args)
    {
      var directory = FindValueOfVarInStrArr(args, "executable");

      // File.Exists returns false for a null path, so a missing executable= also ends up here.
      if (!File.Exists(directory))
      {
        Printer.PrintError("Unable to locate binaries - please pass along a valid path to /executable=");
        return;
      }

      directory = new FileInfo(directory).DirectoryName;

      var commandLineArguments = FindValueOfVarInStrArr(args, "engineargs");

      var memoryTrackerStr = FindValueOfVarInStrArr(args, "memorytracker");

      var memoryTracker = memoryTrackerStr == "true";

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");

      uint buildId;

      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      var testRenderingStr = FindValueOfVarInStrArr(args, "testrendering");

      var testRendering = testRenderingStr == "true";

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      if (!int.TryParse(timeoutStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      // Unlike the Validate helpers, this check comes after buildid and timeout, so a bad buildid
      // is reported before a bad scene.
      ResourceID sceneId = ParseOptionalSceneArgument(args);
      if (sceneId == null)
      {
        return;
      }

      // A null runtime is passed for the standalone engine test.
      G2EngineTest test = new G2EngineTest(commandLineArguments, directory, sceneId, null, buildId, memoryTracker,
                                   shouldCycleCheckpoints, testRendering, timeout);
      test.Start();
    }

    /// <summary>
    /// Runs the PC sushi engine test after ValidatePcArguments. It adds memorytracker,
    /// cyclecheckpoints and testrendering flags, each on only for the exact text 'true', plus the
    /// required buildid and timeout.
    /// </summary>
    private static void PcEngineSushiTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;

      ValidatePcArguments(args, out commandLineArguments, out directory, out sceneId);

      if (Printer.HasErrors)
      {
        return;
      }

      var memoryTrackerStr = FindValueOfVarInStrArr(args, "memorytracker");

      var memoryTracker = memoryTrackerStr == "true";

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var testRenderingStr = FindValueOfVarInStrArr(args, "testrendering");

      var testRendering = testRenderingStr == "true";

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");

      uint buildId;

      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      if (!int.TryParse(timeoutStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      // The runtime folder is passed as an empty string here, whereas PcStandaloneTest passes
      // null.
      G2EngineSushiTest test = new G2EngineSushiTest(commandLineArguments, directory, sceneId, "", buildId, memoryTracker,
                                   shouldCycleCheckpoints, testRendering, timeout);
      test.Start();
    }

    /// <summary>
    /// Runs the PC audio test. Only args, scene, executable and buildid are read, and the remaining
    /// constructor arguments are fixed at false, false and 0. No timeout= value is used on this
    /// path.
    /// </summary>
    private static void PcEngineAudioTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;

      ValidatePcArguments(args, out commandLineArguments, out directory, out sceneId);

      if (Printer.HasErrors)
      {
        return;
      }

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");

      uint buildId;

      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      G2EngineSushiAudioTest test = new G2EngineSushiAudioTest(commandLineArguments, directory, sceneId, "", buildId, false,
                                   false, 0);
      test.Start();
    }

    /// <summary>
    /// Reads the same arguments with the same rules as PcEngineAudioTest; only the test type,
    /// G2EngineSushiWorldAudioTest, differs.
    /// </summary>
    private static void PcEngineWorldAudioTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;

      ValidatePcArguments(args, out commandLineArguments, out directory, out sceneId);

      if (Printer.HasErrors)
      {
        return;
      }

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");

      uint buildId;

      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      G2EngineSushiWorldAudioTest test = new G2EngineSushiWorldAudioTest(commandLineArguments, directory, sceneId, "", buildId, false,
                                   false, 0);
      test.Start();
    }

    /// <summary>
    /// Runs the PC sushi controller test. controllerPath and testDefinitionPath are not checked
    /// here and may be null when they are not given. testrendering is not read on this path.
    /// </summary>
    private static void PcEngineSushiControllerTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;

      ValidatePcArguments(args, out commandLineArguments, out directory, out sceneId);

      if (Printer.HasErrors)
      {
        return;
      }

      var memoryTrackerStr = FindValueOfVarInStrArr(args, "memorytracker");

      var memoryTracker = memoryTrackerStr == "true";

      var shouldCycleCheckpoints = FindValueOfVarInStrArr(args, "cyclecheckpoints") == "true";

      var buildIdStr = FindValueOfVarInStrArr(args, "buildid");

      uint buildId;

      if (!uint.TryParse(buildIdStr, out buildId))
      {
        Printer.PrintError("Build ID not a valid number ({0})", buildIdStr);
        return;
      }

      var timeoutStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      if (!int.TryParse(timeoutStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      var controllerPath = FindValueOfVarInStrArr(args, "controllerPath");

      var testDefinitionPath = FindValueOfVarInStrArr(args, "testDefinitionPath");

      G2EngineSushiControllerTest test = new G2EngineSushiControllerTest(
        commandLineArguments,
        directory,
        sceneId,
        "",
        buildId,
        memoryTracker,
        shouldCycleCheckpoints,
        timeout,
        controllerPath,
        testDefinitionPath
        );

      test.Start();
    }

    /// <summary>
    /// Runs the PC sushi profiler. Only the timeout is read beyond validation; the build id is
    /// fixed at 0 and the two flags at false, as the named arguments show.
    /// </summary>
    private static void PcEngineSushiProfilerTest(string[] args)
    {
      string commandLineArguments;
      string directory;
      ResourceID sceneId;

      ValidatePcArguments(args, out commandLineArguments, out directory, out sceneId);

      if (Printer.HasErrors)
      {
        return;
      }

      var buildIdStr = FindValueOfVarInStrArr(args, "timeout");
      int timeout;
      if (!int.TryParse(buildIdStr, out timeout))
      {
        timeout = G2EngineTestBase.DEFAULT_TIMEOUT;
      }
      else
      {
        timeout = timeout * 1000;
      }

      G2EngineMicroProfiler test = new G2EngineMicroProfiler(commandLineArguments, directory, sceneId, runtimeFolder: "", buildId: 0, doMemTracking: false, doCheckpointCycle: false, timeOut: timeout);
      test.Start();
    }

    /// <summary>
    /// STAThread makes the main thread a single-threaded COM apartment.
    /// </summary>
    [STAThread]
    static int Main(string[] rawArgs)
    {
      // From here on, Main reads app.Args rather than rawArgs, and app is kept so that PauseAtEnd
      // can run in the finally block.
      G2Application app = new G2Application(rawArgs, "Code-Editor Bugs", false);
      int retCode;
      try
      {
        var args = app.Args;
        // An empty argument list is an error, exit code 1, and help is printed as well. An
        // explicit -? or /? prints help and exits with 0.
        if (args.Length == 0)
        {
          Printer.PrintError("No arguments found");
          WriteHelpToConsole();
          Printer.PrintError("");
          retCode = 1;
        }
        else if (args[0] == "-?" || args[0] == "/?")
        {
          WriteHelpToConsole();
          retCode = 0;
        }
        else
        {
          var platform = FindValueOfVarInStrArr(args, "platform");

          // platform= and testtype= are both required before any dispatch. Each missing one gives
          // exit code 1 without the summary of errors.
          if (platform.IsNullOrEmpty())
          {
            Printer.PrintError("No platform argument found");
            retCode = 1;
          }
          else
          {
            var testtype = FindValueOfVarInStrArr(args, "testtype");

            if (testtype.IsNullOrEmpty())
            {
              Printer.PrintError("No testtype argument found");
              retCode = 1;
            }
            else
            {
              // Platform and test type are lowered for the switches, so PC and pc are the same.
              // Unknown values only print an error and fall through to the Printer.HasErrors check
              // below.
              switch (platform.ToLower())
              {
                case "orbis":
                  switch (testtype.ToLower())
                  {
                    case "engine":
                      Printer.PrintLine("Executing engine test");
                      OrbisStandaloneTest(args);
                      break;
                    case "enginesushi":
                      Printer.PrintLine("Executing Sushi test");
                      OrbisSushiTest(args);
                      break;
                    case "profiler":
                      Printer.PrintLine("Executing orbis profiling test");
                      OrbisProfilerTest(args);
                      break;
                    default:
                      Printer.PrintError("G2Tester: testType \"" + testtype + "\" is not a valid test type for durango");
                      break;
                  }
                  break;
                case "durango":
                  switch (testtype.ToLower())
                  {
                    case "engine":
                      Printer.PrintLine("Executing engine test");
                      DurangoStandaloneTest(args);
                      break;
                    case "enginesushi":
                      Printer.PrintLine("Executing (sushi-)engine test");
                      DurangoSushiTest(args);
                      break;
                    case "profiler":
                      Printer.PrintLine("Executing engine test");
                      DurangoProfiler(args);
                      break;
                    default:
                      Printer.PrintError("G2Tester: testType \"" + testtype + "\" is not a valid test type for durango");
                      break;
                  }
                  break;
                case "pc":
                  switch (testtype.ToLower())
                  {
                    case "editor":
                      Printer.PrintLine("Executing Editor test");
                      EditorTest(args);
                      break;
                    case "editorconsole":
                      Printer.PrintLine("Executing Editor test");
                      EditorConsoleTest(args);
                      break;
                    case "engine":
                      Printer.PrintLine("Executing PC engine test");
                      PcStandaloneTest(args);
                      break;
                    case "enginesushi":
                      Printer.PrintLine("Executing PC sushibuild test");
                      PcEngineSushiTest(args);
                      break;
                    case "remoteengine":
                      Printer.PrintLine("Executing remote PC engine test");
                      PCRemoteEngineTest(args);
                      break;
                    case "remoteengineperformance":
                      Printer.PrintLine("Executing remote PC engine test");
                      PCRemoteEnginePerformanceTest(args);
                      break;
                    case "sushicontroller":
                      Printer.PrintLine("Executing PC sushibuild controller test");
                      PcEngineSushiControllerTest(args);
                      break;
                    case "sushiprofiler":
                      Printer.PrintLine("Executing PC sushibuild Profiler test");
                      PcEngineSushiProfilerTest(args);
                      break;
                    case "engineaudio":
                      Printer.PrintLine("Executing PC audio dialog test");
                      PcEngineAudioTest(args);
                      break;
                    case "engineworldaudio":
                      Printer.PrintLine("Executing PC audio dialog test");
                      PcEngineWorldAudioTest(args);
                      break;
                    default:
                      Printer.PrintError("G2Tester: testType \"" + testtype + "\" is not a valid test type");
                      break;
                  }
                  break;
                default:
                  Printer.PrintError("G2Tester: Platform \"" + platform + "\" is not a valid platform");
                  break;
              }

              // This single check covers errors from validation, dispatch and the runners alike,
              // so a run that printed any error ends with exit code 1 and a summary.
              if (Printer.HasErrors)
              {
                Printer.PrintSummaryOfErrors();
                retCode = 1;
              }
              else
              {
                retCode = 0;
              }
            }
          }
        }
      }
      finally
      {
        // Runs on a normal return and when a runner throws. In the second case the pause happens
        // first, and then the exception leaves Main without reaching the return.
        app.PauseAtEnd();
      }

      return retCode;
    }

    #region Help printing

    /// <summary>
    /// Prints fixed usage text only. The platform and testtype values that are actually accepted
    /// are those in the switch statements in Main.
    /// </summary>
    private static void WriteHelpToConsole()
    {
      Printer.PrintLine("Usage: G2Tester <options>");
      Printer.PrintLine("");
      Printer.PrintLine("Examples:");
      Printer.PrintLine("G2Tester platform=pc executable=code/_out/Win32/Debug/engine.exe");
      Printer.PrintLine("\tscene=assembly:/Scenes/L02B/L02B_Main.entity runtime=HM5Code");
      Printer.PrintLine("");
      Printer.PrintLine("Required:");
      Printer.PrintLine("testtype=<type> : Define the type of test. Values: editor, engine, enginesushi, remoteengine");
      Printer.PrintLine("platform=<platform name> : Defines what platform to run on. Values: pc, durango");
      Printer.PrintLine("executable=<full path> : The full path to the testable executable");
      Printer.PrintLine("scene=<resource id> : (not required for unittest) The resource id to the scene");
      Printer.PrintLine("");
      Printer.PrintLine("Optional:");
      Printer.PrintLine("args=<arg1 arg2 etc.> : Additional arguments that are prepended to the argument string");
      Printer.PrintLine("runtime=<inner dir> : Name of runtime folder under Runtime");
      Printer.PrintLine("memorytracker=<bool>: Used only on xbox and ps3.");
      Printer.PrintLine("performanceprefix=<prefix> : Enable performance dumping. Only for ps3 now");
      Printer.PrintLine("performancetime=<N> : Number of seconds to spend on each jump point when performance dumping");
      Printer.PrintLine("\tIf given then memory tracking will be enabled.");
      Printer.PrintLine("\tRequires that the executable is compiled with memory tracking enabled.");
      Printer.PrintLine("buildid : Only used if memorytracker is enabled. Specifies");
      Printer.PrintLine("\tthe id that the memory tracking data is stored by");
      Printer.PrintLine("target=<T> : PS3 Only. Name of target to run on");
      Printer.PrintLine("cyclecheckpoints=<bool> : Optional.");
      Printer.PrintLine("layoutconfig=<resource ID> : Optional.");
    }

    #endregion Help printing
  }
}
