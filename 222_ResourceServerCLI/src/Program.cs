/*
 * Runs one resource-server command per process. The first positional argument picks a handler from
 * a case-insensitive table, and every later positional argument is passed on to that handler. Most
 * handlers check the argument count through one of the shared Execute* helpers, which also turn an
 * argument into a ResourceID. The handler's bool result becomes the exit code. Main must fill the
 * table before anything else, because the help text lists it. It then sets up a dispatcher, source
 * control and the working directory before any handler runs, and after the handler it waits for
 * queued database calls before returning.
 */
using RENNOTIX.Base.CommandLineParser;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.IO;

namespace ResourceServerCLI
{
  partial class Program
  {
    static int Main(string[] args)
    {
      // This must run before WriteHelpText, which lists the table. It is also called only once,
      // because Dictionary.Add throws on a duplicate key.
      SetUpCommandHandlers();
      G2Application app = new G2Application(args, "Code-Core", false);

      Parser parser = new Parser(true);
      ResourceServerCLIOptions options;
      List<string> items;
      // Help is shown and 1 is returned when parsing fails, when no command word is given, or when
      // the help switch is set. items keeps the command word at index 0, so "Lock foo" gives items
      // = ["Lock", "foo"].
      if (!parser.TryParse(out options, out items, new ConsoleErrorContext()) || items.Count == 0 || options.Help)
      {
        WriteHelpText(parser);
        return 1;
      }

      // The handler runs inside this using block, so the source control object is disposed even
      // when a handler or the directory change throws.
      using (var sourceControl = new SourceControl())
      {
        RemoteCallManager.SetMainDispatcher(new ManualDispatcher(System.Threading.Thread.CurrentThread));

        // After this call, relative paths given as arguments resolve against the executable's
        // directory, not the shell's directory.
        SetCurrentDirectoryFromExecutable(parser.ApplicationName);

        string command = items[0];
        CommandDescription commandDescription;
        // The dictionary ignores case, so "checkout" finds the "CheckOut" handler.
        if (!m_commandHandlers.TryGetValue(command, out commandDescription))
        {
          System.Console.WriteLine("Unknown command '{0}'.", command);
          return 1;
        }

        var result = commandDescription.handler(command, items);
        // Waits for the database's queued calls to be sent before the process exits. For
        // BeginLoadResource this is the only waiting done, because its completion callback is
        // empty.
        Singleton<ResourceDatabase>.Instance.WaitForQueuedCallsSent();

        // The handler's true maps to exit code 0 and false maps to 1, the same code used for bad
        // usage.
        return result ? 0 : 1;
      }
    }

    /// <summary>
    /// A rooted directory is only asserted to exist before it is used. A relative one is joined to
    /// the current directory and must exist, or InvalidOperationException is thrown. Example:
    /// "bin\tool.exe" run from "C:\work" sets "C:\work\bin". A bare "tool.exe" gives an empty
    /// directory, and combining it with the current directory leaves the current directory
    /// unchanged.
    /// </summary>
    private static void SetCurrentDirectoryFromExecutable(string executableFilePath)
    {
      // Supports both the relative path case and the absolute path case.
      string executableDirectory = Path.GetDirectoryName(executableFilePath);
      if (Path.IsPathRooted(executableDirectory))
      {
        G2Debug.Assert(Directory.Exists(executableDirectory));
        Environment.CurrentDirectory = executableDirectory;
      }
      else
      {
        string resolvedExecutableDirectory = Path.Combine(Environment.CurrentDirectory, executableDirectory);
        if (Directory.Exists(resolvedExecutableDirectory))
        {
          Environment.CurrentDirectory = resolvedExecutableDirectory;
        }
        else
        {
          throw new InvalidOperationException(string.Format("Unable to set current working directory from the executable path '{0}' and current directory '{1}'.", executableFilePath, Environment.CurrentDirectory));
        }
      }
    }

    /// <summary>
    /// Pairs a handler with its one-line help text. A handler gets the command word and the full
    /// items list, and returns success.
    /// </summary>
    private struct CommandDescription
    {
      public CommandDescription(Func<string, List<string>, bool> handler, string helpText)
      {
        this.helpText = helpText;
        this.handler = handler;
      }

      public string helpText;
      public Func<string, List<string>, bool> handler;
    }

    private static Dictionary<string, CommandDescription> m_commandHandlers = new Dictionary<string, CommandDescription>(StringComparer.OrdinalIgnoreCase);
    
    private static void SetUpCommandHandlers()
    {
      m_commandHandlers.Add("DeleteResource", new CommandDescription(HandleDeleteResource, "Delete a resource on disk."));
      m_commandHandlers.Add("AddResourceToSourceControl", new CommandDescription(HandleAddResourceToSourceControl, "Add a file to source control."));
      m_commandHandlers.Add("CheckOut", new CommandDescription(HandleCheckOut, "Check a file out from source control (aka. open for edit)."));
      m_commandHandlers.Add("GetLatest", new CommandDescription(HandleGetLatest, "Get the latest version of a file from source control."));
      m_commandHandlers.Add("Revert", new CommandDescription(HandleRevert, "Revert a file in source control."));
      m_commandHandlers.Add("Delete", new CommandDescription(HandleDelete, "Delete a file in source control."));
      m_commandHandlers.Add("Lock", new CommandDescription(HandleLock, "Lock a file in source control."));
      m_commandHandlers.Add("Unlock", new CommandDescription(HandleUnlock, "Unlock a file in source control."));
      m_commandHandlers.Add("GetResourceSourceControlStatus", new CommandDescription(HandleGetResourceSourceControlStatus, "Get the source control status of a resource. Prints the relevant information to stdout."));
      m_commandHandlers.Add("ConvertFilePathToResourceID", new CommandDescription(HandleConvertFilePathToResourceID, "Convert a file path to a resource ID. The result is written to stdout."));
      m_commandHandlers.Add("ConvertResourceIDToFilePath", new CommandDescription(HandleConvertResourceIDToFilePath, "Convert a resource ID to a file path. The result is written to stdout."));
      m_commandHandlers.Add("LoadResource", new CommandDescription(HandleLoadResource, "Ensures that a resource is up-to-date and prints any error to stderr. The optional second argument specifies packer priority."));
      m_commandHandlers.Add("BeginLoadResource", new CommandDescription(HandleBeginLoadResource, "Asynchronously ensure that a resource is up-to-date. The optional second argument specifies packer priority. This is an asynchronous operation: The resource is NOT up-to-date when ResourceServerCLI exits."));
      m_commandHandlers.Add("ClearStats", new CommandDescription(HandleClearStats, "Clears the current ResourceServer stat collection"));
      m_commandHandlers.Add("WriteStats", new CommandDescription(HandleWriteStats, "Writes the current ResourceServer stat collection"));
      m_commandHandlers.Add("FlushRuntimeResourceIDsResolver", new CommandDescription(HandleFlushRuntimeResourceIDsResolver, "Make sure the runtimeresourceids.gz file has been flushed."));
      m_commandHandlers.Add("DumpDBAsText", new CommandDescription(HandleDumpDBAsText, "Saves a g2 meta-database as text. Argument specifies path to db (defaults to current db)"));
      m_commandHandlers.Add("FixDB", new CommandDescription(HandleFixDB, "Saves a g2 meta-database as text. Argument specifies path to db (defaults to current db)"));
      m_commandHandlers.Add("DumpResourceList", new CommandDescription(HandleDumpResourceList, "Dump a list of all resources to the console"));
    }

    private static void WriteHelpText(Parser parser)
    {
      System.Console.WriteLine("This is the command-line interface to the Resource Server.");
      System.Console.WriteLine(parser.GetDocumentation<ResourceServerCLIOptions>("<command>", null));
      System.Console.WriteLine("Supported commands:");
      foreach (var commandAndDescription in m_commandHandlers)
      {
        // The key and its colon are left-aligned in a 28-character column. Longer keys such as
        // "GetResourceSourceControlStatus:" (31 characters) overflow the column and push their
        // description right.
        System.Console.WriteLine(string.Format("  {0,-28} {1}", commandAndDescription.Key + ":", commandAndDescription.Value.helpText));
      }
    }

    /// <summary>
    /// Has no argument-count check, so any extra arguments are ignored. It lists the files under
    /// the directories that the "assembly:/" and "modules:/" roots map to.
    /// </summary>
    private static bool HandleDumpResourceList(string command, List<string> items)
    {
      string assemblyPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/"));
      PrintResources(assemblyPath);
      string modulesPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("modules:/"));
      PrintResources(modulesPath);
      return true;
    }

    static void PrintResources(string rootPath)
    {
      // Walks every file in every subdirectory below the root.
      foreach (string filePath in Directory.EnumerateFiles(rootPath, "*", SearchOption.AllDirectories))
      {
        // The path is lowercased before conversion, so the printed ID comes from the lowercased
        // path.
        ResourceID resourceId = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(filePath.ToLowerInvariant());
        System.Console.WriteLine(resourceId);
        
        ResourceScanData resourceScanData = Singleton<ResourceDatabase>.Instance.GetResourceScanData(resourceId);
        // When a file has no scan data, only its own ID is printed and it lists no sub-resources.
        if(resourceScanData != null)
        {
          foreach (SubResourceScanData subResource in resourceScanData.subResources)
          {
            System.Console.WriteLine(subResource.id);
          }
        }
      }
    }

    /// <summary>
    /// Takes exactly one argument, either a backslash path or a resource ID, and returns the
    /// database's delete result unchanged.
    /// </summary>
    private static bool HandleDeleteResource(string command, List<string> items)
    {
      if (items.Count != 2)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      ResourceID resourceID = ConvertArgumentToResourceID(items[1]);
      return Singleton<ResourceDatabase>.Instance.DeleteResource(resourceID);
    }

    private static bool HandleLock(string command, List<string> items)
    {
      // The single resource is wrapped in a one-element array for the batch Lock call. The same is
      // done for Unlock.
      return ExecuteResourceIDCommand(command, items, resourceID => ResourceSourceControl.Lock(SourceControl.Instance, new[] { resourceID }));
    }

    private static bool HandleUnlock(string command, List<string> items)
    {
      return ExecuteResourceIDCommand(command, items, resourceID => ResourceSourceControl.Unlock(SourceControl.Instance, new[] { resourceID }));
    }

    /// <summary>
    /// Prints one key=value line per status field, so a caller can split the output on newlines and
    /// then on the first '='.
    /// </summary>
    private static bool HandleGetResourceSourceControlStatus(string command, List<string> items)
    {
      Func<ResourceID, bool> execute = resourceID =>
      {
        ResourceSourceControlStatus status = ResourceSourceControl.GetStatus(SourceControl.Instance, resourceID);
        string safeErrorMessage = null;
        if (status.errorMessage != null)
        {
          // Newlines in the error are turned into a literal backslash-n so the message stays on
          // one line. A null error prints as "errorMessage=" with an empty value.
          safeErrorMessage = status.errorMessage.Replace("\n", "\\n");
        }
        System.Console.WriteLine(string.Format("{0}={1}", "headRevision", status.headRevision));
        System.Console.WriteLine(string.Format("{0}={1}", "haveRevision", status.haveRevision));
        System.Console.WriteLine(string.Format("{0}={1}", "valid", status.valid));
        System.Console.WriteLine(string.Format("{0}={1}", "inChangeList", status.inChangeList));
        System.Console.WriteLine(string.Format("{0}={1}", "inOurChangeList", status.inOurChangeList));
        System.Console.WriteLine(string.Format("{0}={1}", "headAction", status.headAction));
        System.Console.WriteLine(string.Format("{0}={1}", "action", status.action));
        System.Console.WriteLine(string.Format("{0}={1}", "headType", status.headType));
        System.Console.WriteLine(string.Format("{0}={1}", "type", status.type));
        System.Console.WriteLine(string.Format("{0}={1}", "locked", status.locked));
        System.Console.WriteLine(string.Format("{0}={1}", "ourLock", status.ourLock));
        System.Console.WriteLine(string.Format("{0}={1}", "submitLocked", status.submitLocked));
        System.Console.WriteLine(string.Format("{0}={1}", "ourSubmitLock", status.ourSubmitLock));
        System.Console.WriteLine(string.Format("{0}={1}", "exclusiveLocked", status.ExclusiveLocked));
        System.Console.WriteLine(string.Format("{0}={1}", "ourExclusiveLock", status.OurExclusiveLock));
        System.Console.WriteLine(string.Format("{0}={1}", "errorMessage", safeErrorMessage));
        // Returns true even when the status reports valid=False. Only the argument-count check can
        // make this command fail.
        return true;
      };
      return ExecuteResourceIDCommand(command, items, execute);
    }

    private static bool HandleConvertFilePathToResourceID(string command, List<string> items)
    {
      // The argument goes to the database as a raw path, without the backslash test in
      // ConvertArgumentToResourceID. A null result prints nothing and fails the command.
      Func<string, bool> execute = filePath =>
        {
          ResourceID resourceID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(filePath);
          if (resourceID != null)
          {
            System.Console.WriteLine(resourceID);
            return true;
          }
          return false;
        };
      return ExecuteStringCommand(command, items, execute);
    }

    /// <summary>
    /// Takes no arguments, so the items list must hold only the command word.
    /// </summary>
    private static bool HandleClearStats(string command, List<string> items)
    {
      Func<bool> execute = () =>
        {
          Singleton<ResourceDatabase>.Instance.ClearStats();
          return true;
        };
      return ExecuteVoidCommand(command, items, execute);
    }

    private static bool HandleWriteStats(string command, List<string> items)
    {
      // The single argument is the output file path passed to WriteStats.
      Func<string, bool> execute = filePath =>
        {
          Singleton<ResourceDatabase>.Instance.WriteStats(filePath);
          return true;
        };
      return ExecuteStringCommand(command, items, execute);
    }

    private static bool HandleFlushRuntimeResourceIDsResolver(string command, List<string> items)
    {
      Func<bool> execute = () =>
        {
          Singleton<ResourceDatabase>.Instance.FlushRuntimeResourceIDsResolver();
          return true;
        };
      return ExecuteVoidCommand(command, items, execute);
    }

    private static bool HandleConvertResourceIDToFilePath(string command, List<string> items)
    {
      Func<ResourceID, bool> execute = resourceID =>
        {
          string filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resourceID);
          if (filePath != null)
          {
            System.Console.WriteLine(filePath);
            return true;
          }
          return false;
        };
      return ExecuteResourceIDCommand(command, items, execute);
    }

    private static bool HandleLoadResource(string command, List<string> items)
    {
      // On success the output message goes to stdout. On failure the error goes to stderr, while
      // the output message still goes to stdout after a header.
      Func<ResourceID, int?, bool> execute = (resourceID, priority) =>
        {
          LoadResourceResult loadResult;
          if (priority.HasValue)
          {
            Singleton<ResourceDatabase>.Instance.LoadResource(resourceID, priority.Value, out loadResult);
          }
          else
          {
            Singleton<ResourceDatabase>.Instance.LoadResource(resourceID, out loadResult);
          }
          if (loadResult.Succeded)
          {
            System.Console.WriteLine("{0}", loadResult.outputMessage);
            return true;
          }
          System.Console.Error.WriteLine("ERROR:");
          System.Console.Error.WriteLine("{0}", loadResult.errorMessage);
          System.Console.WriteLine("Output message:");
          System.Console.WriteLine("{0}", loadResult.outputMessage);
          return false;
        };
      return ExecuteResourceIDAndOptionalPriorityCommand(command, items, execute);
    }

    private static bool HandleBeginLoadResource(string command, List<string> items)
    {
      // Both branches pass an empty completion callback and return true at once, so the exit code
      // does not reflect the load result.
      Func<ResourceID, int?, bool> execute = (resourceID, priority) =>
        {
          if (priority.HasValue)
          {
            Singleton<ResourceDatabase>.Instance.BeginLoadResource(resourceID, (info) => { }, priority.Value);
          }
          else
          {
            Singleton<ResourceDatabase>.Instance.BeginLoadResource(resourceID, (info) => { });
          }
          return true;
        };
      return ExecuteResourceIDAndOptionalPriorityCommand(command, items, execute);
    }

    /// <summary>
    /// Takes zero or one argument. With none it uses the current meta-database path.
    /// </summary>
    private static bool HandleDumpDBAsText(string command, List<string> items)
    {
      if (items.Count > 2)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      string dbpath = MetaDB.MetaData2.DbPath;
      if (items.Count == 2)
      {
        dbpath = items[1];
      }
      // The text goes next to the database with its extension swapped, so "data\meta.db" gives
      // "data\meta.txt". The writer is flushed and closed when the using block ends.
      using (StreamWriter w = new StreamWriter(Path.ChangeExtension(dbpath, "txt")))
      {
        MetaDB.MetaData2.DumpAsText(dbpath, w);
      }
      return true;
    }

    private static bool HandleFixDB(string command, List<string> items)
    {
      if (items.Count > 2)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      string dbpath = MetaDB.MetaData2.DbPath;
      if (items.Count == 2)
      {
        dbpath = items[1];
      }
      // The repair report is written straight to stdout.
      MetaDB.MetaData2.FixDB(dbpath, System.Console.Out);
      return true;
    }

    /// <summary>
    /// items still holds the command word, so a Count of 1 means no arguments. The same offset
    /// applies to every Execute* helper.
    /// </summary>
    private static bool ExecuteVoidCommand(string command, List<string> items, Func<bool> execute)
    {
      if (items.Count != 1)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      bool result = execute();
      return result;
    }

    private static bool ExecuteStringCommand(string command, List<string> items, Func<string, bool> execute)
    {
      if (items.Count != 2)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      // The single argument is passed as it stands, with no conversion.
      bool result = execute(items[1]);
      return result;
    }

    private static bool ExecuteResourceIDCommand(string command, List<string> items, Func<ResourceID, bool> execute)
    {
      if (items.Count != 2)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      // The argument is converted through ConvertArgumentToResourceID, so either a backslash path
      // or a resource ID is accepted.
      ResourceID resourceID = ConvertArgumentToResourceID(items[1]);
      bool result = execute(resourceID);
      return result;
    }

    private static bool ExecuteResourceIDAndOptionalPriorityCommand(string command, List<string> items, Func<ResourceID, int?, bool> execute)
    {
      // Accepts one or two arguments: a resource, then an optional priority.
      if (items.Count < 2 || items.Count > 3)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      ResourceID resourceID = ConvertArgumentToResourceID(items[1]);
      int? priority = null;
      // Example: "LoadResource foo 5" gives priority 5. "LoadResource foo abc" prints an error and
      // returns false without calling execute. int.TryParse also accepts signed values such as
      // "-3".
      if (items.Count >= 3)
      {
        string priorityText = items[2];
        int priorityValue;
        if (!int.TryParse(priorityText, out priorityValue))
        {
          System.Console.Error.WriteLine("ERROR: Failed to parse priority '{0}'", priorityText);
          return false;
        }
        priority = priorityValue;
      }

      bool result = execute(resourceID, priority);
      return result;
    }

    /// <summary>
    /// Always passes GetLatestAction.AllowNotLatest, so a checkout through here never gets the latest
    /// version first.
    /// </summary>
    private static bool ExecuteCheckOutCommand(string command, List<string> items, Func<ResourceID, GetLatestAction, bool> execute)
    {
      // Takes exactly one argument, converted the same way as in ExecuteResourceIDCommand.
      if (items.Count != 2)
      {
        System.Console.WriteLine("Wrong number of arguments for the command '{0}'.", command);
        return false;
      }

      ResourceID resourceID = ConvertArgumentToResourceID(items[1]);
      bool result = execute(resourceID, GetLatestAction.AllowNotLatest);
      return result;
    }

    /// <summary>
    /// Only a backslash marks an argument as a path, so a forward-slash path such as "a/b" is used
    /// as a resource ID.
    /// </summary>
    private static ResourceID ConvertArgumentToResourceID(string argument)
    {
      // If it's a path, try to convert it to a resource ID. Otherwise, assume that it's actually a resource ID.
      if (argument.Contains("\\"))
        return Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(argument);
      else
        return new ResourceID(argument);
    }
  }
}
