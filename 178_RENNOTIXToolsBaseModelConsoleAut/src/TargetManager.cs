using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using TargetModel = RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  /// <summary>
  /// Process-wide owner of the console plug-in libraries; only plug-ins that load and pass the SDK
  /// version check are kept, keyed by assembly name.
  /// </summary>
  public sealed class TargetManager : DisposableSingleton<TargetManager>
  {
    public const string TRACESINK_CHANNEL = "TargetManager";

    /// <summary>
    /// Keys are assembly names without ".dll"; each maps to a display description and the platform
    /// it serves. Every platform should appear at most once, or the TargetType lookups below stop
    /// being unique.
    /// </summary>
    private static readonly Dictionary<string, TargetManagerInfo> TARGET_MANAGER_ASSEMBLIES =
      new Dictionary<string, TargetManagerInfo>
      {
        {
          "RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation",
          new TargetManagerInfo("Xbox One Manager",
            TargetType.XboxOne)
        },
        {
          "RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation",
          new TargetManagerInfo("PS4 Manager",
            TargetType.PS4)
        }
      };

    private readonly object loadedTargetManagersMutex = new object();
    private readonly Dictionary<string, ITargetManager> loadedTargetManagers =
      new Dictionary<string, ITargetManager>();

    /// <summary>
    /// Every known plug-in is tried once; a configuration failure only traces and skips that
    /// platform, so the manager still works with whatever loaded. Other exception types are not
    /// caught and abort construction.
    /// </summary>
    public TargetManager()
    {
      foreach (string name in TARGET_MANAGER_ASSEMBLIES.Keys)
      {
        try
        {
          LoadTargetManager(name);
        }
        catch (TargetConfigurationException ex)
        {
          TraceSink.TraceError(typeof(TargetManager).Name,
            "Unable to load target manager {0}:\n{1}", name, ex);
        }
      }
    }

    /// <summary>
    /// This is a live list of targets connected to the plugin instance. This means that
    /// targets will remain in the list with their respective error states if they are
    /// unavailable. This makes one of two assumptions:
    /// 1. Target ID's are unique between platforms, for now this should be true
    /// 2. The host running the plugin is running on the console natively
    /// It is understood that these assumptions may change in the future.
    /// </summary>
    public IEnumerable<ITarget> Targets
    {
      get
      {
        List<ITargetManager> loadedTargetManagersList;
        lock (loadedTargetManagersMutex)
        {
          // Since the targets taken from this list may be accessed native code, we
          // should not hold onto a lock while YIELDING any subset of the targets
          // list.
          loadedTargetManagersList = loadedTargetManagers.Values.ToList();
        }

        // SelectMany is lazy, so each plug-in's Targets is read only when the caller enumerates,
        // after the lock is released.
        return loadedTargetManagersList.SelectMany(targetManager => targetManager.Targets);
      }
    }

    /// <summary>
    /// Only loaded plug-ins that return non-null options appear; a platform that failed to load is
    /// absent rather than mapped to null.
    /// </summary>
    public IEnumerable<KeyValuePair<TargetType, object>> UserOptions
    {
      get
      {
        var result = new Dictionary<TargetType, object>();

        lock (loadedTargetManagersMutex)
        {
          foreach (var targetManagerNameInfoPair in loadedTargetManagers)
          {
            var options = targetManagerNameInfoPair.Value.UserOptions;

            if (options != null) // target manager may specify that there are no options
            {
              var targetType = GetTargetManagerTargetType(targetManagerNameInfoPair.Key);
              // Add throws on a duplicate key, so two loaded plug-ins sharing a TargetType would
              // make this getter fail.
              result.Add(targetType, options);
            }
          }
        }

        return result;
      }
    }

    public IEnumerable<string> TargetManagers
    {
      get
      {
        return TARGET_MANAGER_ASSEMBLIES.Keys;
      }
    }

    /// <summary>
    /// Throws KeyNotFoundException for a name not in the fixed table, whether or not it loaded.
    /// </summary>
    public TargetType GetTargetManagerTargetType(string targetManagerName)
    {
      return TARGET_MANAGER_ASSEMBLIES[targetManagerName].TargetType;
    }

    public string GetTargetManagerDescription(string targetManagerName)
    {
      return TARGET_MANAGER_ASSEMBLIES[targetManagerName].Description;
    }

    /// <summary>
    /// Single throws InvalidOperationException both when no entry and when more than one entry has
    /// this type; either case falls back to the placeholder text.
    /// </summary>
    public string GetTargetManagerDescription(TargetType targetType)
    {
      try
      {
        return TARGET_MANAGER_ASSEMBLIES.Values
          .Single(info => (info.TargetType == targetType)).Description;
      }
      catch (InvalidOperationException)
      {
        return "<Unknown TargetManager>";
      }
    }

    /// <summary>
    /// The failure result is built outside the lock since it touches no shared state.
    /// </summary>
    public Result<ITargetManager> GetLoadedTargetManager(string name)
    {
      lock (loadedTargetManagersMutex)
      {
        ITargetManager targetManager;

        if (loadedTargetManagers.TryGetValue(name, out targetManager))
        {
          return Result.Success(targetManager);
        }
      }

      return Result.Failure("The TargetManager '{0}' has "
        + "not been loaded and thus can not be accessed.",
          name);
    }

    /// <summary>
    /// Safe to call again: an already loaded name returns early. The re-entrant lock in
    /// GetLoadedTargetManager is fine because Monitor allows the same thread to re-acquire.
    /// </summary>
    private void LoadTargetManager(string name)
    {
      lock (loadedTargetManagersMutex)
      {
        var loadedResult = GetLoadedTargetManager(name);

        if (loadedResult.HasSucceeded)
        {
          return;
        }

        ITargetManager targetManager = null;
        var targetManagerInstallationVerified = false;

        try
        {
          targetManager = LoadTargetManagerAssembly(name);
          // Reads the plug-in's own Type, not the table entry, to pick the project setting, e.g.
          // "RequiredPS4TargetManagerVersion".
          var expectedVersions = GetExpectedTargetManagerVersions(targetManager.Type);
          string installedVersion;

          try
          {
            installedVersion = targetManager.TargetManagerVersion;
          }
          catch (TargetException e)
          {
            throw new TargetConfigurationException(
              string.Format("Cannot obtain version of {0}.",
              GetTargetManagerDescription(name)), e);
          }

          // Exact string match after trimming; "1.0" does not match "1.00".
          if (!expectedVersions.Contains(installedVersion))
          {
            throw new TargetConfigurationException(
              string.Format("Wrong version of {0} installed: Expected version: {1}, installed version: {2}",
              GetTargetManagerDescription(name), StringUtil.Join(" or ", expectedVersions), installedVersion));
          }

          targetManagerInstallationVerified = true;
        }
        finally
        {
          // Any failure, including exceptions thrown before the flag is set, disposes the
          // half-made plug-in so only verified ones reach the dictionary.
          if (!targetManagerInstallationVerified)
          {
            DisposableUtil.DisposeAndNull(ref targetManager);
          }
        }

        loadedTargetManagers.Add(name, targetManager);
      }
    }

    public bool IsTargetTypeSupported(TargetType? targetType)
    {
      if (!targetType.HasValue)
      {
        return false;
      }

      var targetTypeValue = targetType.Value;

      // True only for types listed in the table, regardless of whether that plug-in actually
      // loaded.
      return TargetManagers.Any(
        targetManager => targetTypeValue == GetTargetManagerTargetType(targetManager));
    }

    /// <summary>
    /// Plug-ins are disposed under the lock so no caller can fetch one mid-teardown; the dictionary
    /// is then emptied so a later Targets call yields nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        lock (loadedTargetManagersMutex)
        {
          foreach (var targetManager in loadedTargetManagers.Values)
          {
            targetManager.Dispose();
          }

          loadedTargetManagers.Clear();
        }
      }
    }

    private struct TargetManagerInfo
    {
      private readonly string description;
      private readonly TargetType targetType;

      public TargetManagerInfo(string description, TargetType targetType)
      {
        this.description = description;
        this.targetType = targetType;
      }

      public string Description
      {
        get
        {
          return description;
        }
      }

      public TargetType TargetType
      {
        get
        {
          return targetType;
        }
      }
    }

    /// <summary>
    /// Loads the plug-in assembly by its display name and returns its single exported
    /// ITargetManager implementation.
    /// </summary>
    private static ITargetManager LoadTargetManagerAssembly(string name)
    {
      var filename = name + ".dll";

      var dllPath = FindAssembly(filename);

      G2Debug.Assert(dllPath != null, string.Format("Target manager assembly '{0}' not found.", filename));

      if (dllPath == null)
      {
        throw new TargetConfigurationException(
          string.Format("Target manager assembly '{0}' not found.", filename));
      }

      Assembly assembly;
      AssemblyName assemblyName;

      try
      {
        assemblyName = AssemblyName.GetAssemblyName(dllPath);
        // Loading by AssemblyName rather than by path lets dependencies resolve through the normal
        // probing rules; a missing dependency surfaces as FileNotFoundException.
        assembly = Assembly.Load(assemblyName);
      }
      catch (FileNotFoundException e)
      {
        throw new TargetConfigurationException(string.Format("Unable to find some dependency of target manager assembly {0}.",
          dllPath), e);
      }

      var newTargetManagers = new List<ITargetManager>();

      foreach (var type in assembly.GetExportedTypes())
      {
        // We can not use the Plugin Registry in those situations in which the device is
        // not supported, and thus don't have the dependencies available. Instead we just
        // assume there is one plugin per library, meaning we can just instance it here.
        // Further this also eliminates any need for clean up at unload because the GC
        // that runs after plugin has been released should handle it.
        if (typeof(ITargetManager).IsAssignableFrom(type))
        {
          ITargetManager pluginInstance;

          try
          {
            pluginInstance = (ITargetManager)ReflectionUtils.CreateInstance(type);
          }
          catch (TargetInvocationException e)
          {
            var innerException = e.InnerException;

            if (innerException is TargetException)
            {
              throw new TargetConfigurationException(
                string.Format("Unable to load target manager assembly {0}.", dllPath),
                innerException);
            }

            throw;
          }

          newTargetManagers.Add(pluginInstance);
          TraceSink.TraceInfo(TRACESINK_CHANNEL, "Registered target manager {0}.", type);
        }
      }

      // An assembly with no implementation is a configuration error; more than one only trips the
      // debug assert and the first is used.
      if (newTargetManagers.Count == 0)
      {
        throw new TargetConfigurationException(
          string.Format("No target managers found in {0}.", dllPath));
      }

      G2Debug.Assert(newTargetManagers.Count == 1, "We do not currently support multiple "
        + "target manager implementations in the same assembly.");

      return newTargetManagers[0];
    }

    // Hard coding SDK search paths in plugin is suboptimal; we should probably eventually read
    // them from the environment; that means an SDK install script that sets the right environment
    // variables for us. This will do for now.
    private static string FindAssembly(string filename)
    {
      // Build output is searched before the platform-specific folder, so a copy there wins.
      var dllPaths = new[] { BuildPath.Path, G2Application.PlatformSpecificDllPath };

      foreach (var path in dllPaths)
      {
        string dllPath = Path.Combine(path, filename);

        if (File.Exists(dllPath))
        {
          return dllPath;
        }
      }

      return null;
    }

    /// <summary>
    /// Reads a comma-separated list, e.g. " 1.2 , 1.3 ," gives "1.2" and "1.3"; empty entries are
    /// dropped. A missing setting is an error, but an empty one yields no versions, so every
    /// installed version is rejected.
    /// </summary>
    private static IEnumerable<string> GetExpectedTargetManagerVersions(TargetType targetType)
    {
      string settingsName = string.Format("Required{0}TargetManagerVersion", targetType);
      string expectedVersions = ProjectPath.GetSettingsString("SDKs", settingsName);

      if (expectedVersions == null)
      {
        throw new TargetConfigurationException(
          string.Format("Failed getting expected target manager version "
            + "for {0} from project settings.", targetType));
      }

      string[] expectedVersionArray = expectedVersions.Split(
        new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

      return expectedVersionArray.Select(version => version.Trim());
    }
  }
}
