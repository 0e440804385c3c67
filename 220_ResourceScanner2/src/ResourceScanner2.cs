/*
 * Hosts the resource scanner service. The constructor publishes the project path option and opens
 * resource-config.ini from the project folder. It then registers remote functions for resource
 * queries, change monitors and source control, and adds the built-in and configured resource
 * protocols. It loads the build rules, and only after they load does it create the ResourceScanner
 * and queue root directories for the initial scan. Start and Stop drive that scanner, and change
 * monitors from remote sites are mapped to global IDs under a lock so scanner notifications reach
 * the site that asked for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using ResourceScanner2.Scanner;

namespace ResourceScanner2
{
	internal sealed class ResourceScanner2
	{
		/// <summary>
		/// Set only at the very end of the constructor, so it stays false when the build rules fail
		/// to load and the scanner is never created.
		/// </summary>
		private readonly bool isInitialized;


		private ProtocolManager protocolManager;

		/// <summary>
		/// Returns true when the resource has no file path or its file does not exist. Only an
		/// IOException or UnauthorizedAccessException while opening an existing file for reading
		/// gives false, and the using block closes the opened stream at once.
		/// </summary>
		internal static bool CanReadResource(ResourceID resource)
		{
			try
			{
				string filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(resource);
				if (!string.IsNullOrEmpty(filePath))
				{
					FileInfo fi = new FileInfo(filePath);
					if (fi.Exists)
						using(fi.OpenRead())
						{}
				}
			}
			catch(IOException)
			{
				return false;
			}
			catch(UnauthorizedAccessException)
			{
				return false;			
			}
			
			return true;
		}

		/// <summary>
		/// Returns the object most recently constructed; the assertion flags access before any
		/// constructor has run.
		/// </summary>
		public static ResourceScanner2 Instance
		{
			get
			{
				G2Debug.Assert(instance != null);

				return instance;
			}
		}

		private readonly RENNOTIX.Tools.Base.IniFile iniFile;

		/// <summary>
		/// Maps a calling site and that site's own monitor ID to a global monitor ID used with the
		/// scanner; every access to it is made under a lock on this object.
		/// </summary>
		private readonly IDMappingManager changeMonitorIDManager = new IDMappingManager();
		private ResourceScanner scanner;
		private static ResourceScanner2 instance;
		
		public bool IsInitialized { get { return isInitialized; } }
		
		public ResourceScanner2(bool initialScanEnabled, string buildRulesFile, TimeSpan discoveryToScanTimeSpan)
		{
			// Assigned before any other step, so Instance returns this object even if a later step
			// of construction throws.
			instance = this;
			protocolManager = new ProtocolManager();

			// Set PROJECT_PATH.
			// We call replace here to make sure that PROJECT_PATH contains a /.
			G2Application.Instance.SetOption("application", "PROJECT_PATH", ProjectPath.Path.Replace("\\", "/"));

			// Read back from the options rather than taken from ProjectPath, so the path used
			// below has forward slashes.
			string projectPath = G2Application.Instance.GetOption("application", "PROJECT_PATH");
			try
			{
				iniFile = new RENNOTIX.Tools.Base.IniFile(Path.Combine(projectPath, "resource-config.ini"));
			}
			catch(IniFileException e)
			{
				// Re-throw exception with a more useful message.
				throw new ApplicationException("Unable to open resource-config.ini. Check if the correct project is selected!", e);
			}
			
			// DO REGISTRATION STUFF SO THE RESOURCE SCANNER CAN WORK ON A USERS PC
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceChildren", new GenericDelegates.Func<List<ResourceID>, ResourceID>(GetResourceChildren), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetReferencedResources", new GenericDelegates.Func<List<ResourceID>, ResourceID>(GetReferencedResources), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetReferencingResources", new GenericDelegates.Func<List<ResourceID>, ResourceID>(GetReferencingResources), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceProperties", new GenericDelegates.Func<Dictionary<string, string>, ResourceID>(GetResourceProperties), "", RemoteCallManager.CallThreadPolicy.AnyOther);

			// Both change monitor functions identify their caller through
			// RemoteCallManager.GetCallingSiteName and use ConcurrentOnLocalThread rather than
			// AnyOther.
			Singleton<RemoteCallManager>.Instance.RegisterFunction("AddChangeMonitor", new GenericDelegates.VoidFunc<int>(AddChangeMonitor), "", RemoteCallManager.CallThreadPolicy.ConcurrentOnLocalThread);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("RemoveChangeMonitor", new GenericDelegates.VoidFunc<int>(RemoveChangeMonitor), "", RemoteCallManager.CallThreadPolicy.ConcurrentOnLocalThread);

			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceSourceControlStatus", new GenericDelegates.Func<ResourceSourceControlStatus, string>(GetResourceSourceControlStatus), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("AddResourceToSourceControl", new GenericDelegates.Func<bool, string>(AddResourceToSourceControl), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("CheckOut", new GenericDelegates.Func<bool, string, bool>(CheckOut), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("GetLatest", new GenericDelegates.Func<bool, string>(GetLatest), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("Revert", new GenericDelegates.Func<bool, string>(Revert), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("RevertIfUnchanged", new GenericDelegates.Func<bool, string>(RevertIfUnchanged), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("Delete", new GenericDelegates.Func<bool, string>(Delete), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("Lock", new GenericDelegates.Func<bool, string>(Lock), "", RemoteCallManager.CallThreadPolicy.AnyOther);
			Singleton<RemoteCallManager>.Instance.RegisterFunction("Unlock", new GenericDelegates.Func<bool, string>(Unlock), "", RemoteCallManager.CallThreadPolicy.AnyOther);

			// The built-in file, applications and project protocols are added before the ini
			// protocols; only applications and project have monitoring enabled.
			AddProtocol("file", "", false);
			// Determine the path to the app folder: the folder of the executable (under Mono the
			// process's main module is the runtime, not this program).
			string applicationPath = BuildPath.Path;

			AddProtocol("applications", applicationPath, true);
			AddProtocol("project", projectPath, true);

			List<string> scanProtocols = new List<string>();

			// Each value has the form "basePath, option, option". The first comma-separated token
			// is the base path, and later tokens are matched case-insensitively against scan and
			// monitor, with other tokens ignored. For example "$(PROJECT_PATH)/art, Scan" gives
			// base path "$(PROJECT_PATH)/art", adds the protocol to the scan list and leaves
			// monitoring off.
			foreach(string protocol in iniFile.GetKeys("resource-protocols"))
			{				
				string basePath = iniFile.GetValue("resource-protocols", protocol);
				string[] tokens = basePath.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries);
				basePath = tokens[0].Trim();

				bool monitor = false;

				for(int index = 1; index < tokens.Length; index++)
				{
					string token = tokens[index].Trim().ToLower();


					if(token == "scan")
					{
						scanProtocols.Add(protocol);
					}

					if(token == "monitor")
					{
						monitor = true;
					}
				}
				
				// Enable macro expansion in basePath.
				basePath = ResourceScanner2.ReplaceMacros(basePath);

                // The expanded base path is parsed as a ResourceID and converted through the
                // resource database, so the ini value is read as a resource ID rather than as a
                // plain file path.
                basePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID(basePath));
                
				AddProtocol(protocol, basePath, monitor);
			}

            // Load the build rules.
            if(!BuildManager.Instance.LoadBuildRules(buildRulesFile))
            {
                // On failure the constructor ends here. The scanner stays null, IsInitialized
                // stays false and no initial scan is queued, while the protocols and remote
                // functions stay registered.
                TraceSink.TraceError("ResourceScanner2", "Unable to load buildrules.xml");
                return;
            }

			scanner = new ResourceScanner(discoveryToScanTimeSpan);

			if (initialScanEnabled)
			{
				foreach (string protocol in scanProtocols)
				{
					// Each scan-enabled protocol is queued by its root resource ID; protocol "art"
					// becomes "art:/".
					scanner.AddDirectory(new ResourceID(protocol + ":/"));
				}
			}

            isInitialized = true;
		}

        /// <summary>
        /// Registers with the shared ProtocolManager singleton, not with the protocolManager field.
        /// </summary>
        private void AddProtocol(string protocolName, string basePath, bool enableMonitoring)
		{
			DisposableSingleton<ProtocolManager>.Instance.AddProtocol(protocolName, basePath, enableMonitoring);
		}

		/// <summary>
		/// Requires a completed constructor, because scanner is null when the build rules failed to
		/// load and after Stop.
		/// </summary>
		public void Start()
		{
			scanner.Start();
		}

		public void Stop()
		{
			if(scanner != null)
			{
				scanner.Stop();
				
				// Stop only requests the stop. This loop polls every millisecond until the scanner
				// reports it has finished, so the disposal below happens after the scanner is
				// idle.
				while(scanner.IsRunning())
				{
					System.Threading.Thread.Sleep(1);
				}
			}

			// Set the scanner to null. This both ensures that the next call to IsRunning will
			// return false and that the remote method DisposeAll can still work when
			// Stop was called explicitly.
			scanner = null;

			DisposableUtil.DisposeAndNull(ref protocolManager);
		}
		
		public bool IsRunning()
		{
			// In order for IsRunning to work as specified, we have to return false if the object
			// was already destroyed. The null check does this, as the next callable methods called by
			// DisposeAll are Stop (which does nothing in that case) and Dispose (which does nothing
			// in the null case).
			return scanner != null && scanner.IsRunning();
		}

		/// <summary>
		/// Replaces all occurences of a macro in the string.
		/// The syntax used is the same as in the Makefiles: $(macro)
		/// We replace:
		/// - the project path
		/// - any option in application section
		/// </summary>
		private static string ReplaceMacros(string sString)
		{
			string sResult = "";
			int iLength, i;
			string macroName;

			// In this syntax, "$$" gives "$", "$(name)" gives the application option, and "$x"
			// stays "$x". A trailing "$" is kept. An unclosed "$(" takes the rest of the string
			// as the name.
			iLength = sString.Length;

			// Builds the result one character at a time. For "$(PROJECT_PATH)/art" with
			// PROJECT_PATH set to "C:/p", the name PROJECT_PATH is collected and its option value
			// appended. The loop's increment then skips the closing parenthesis, giving
			// "C:/p/art".
			for (i=0; i<iLength; i++)
			{
				if (sString[i] == '$')
				{
					// Escape char
					i++;
					if (i >= iLength || sString[i] == '$')
						sResult += "$";
					else if (sString[i] == '(')
					{
						i++;
						macroName = "";
						// Stops on ')' or at the end of the string, and the for increment then
						// moves past that position.
						while ((i < iLength) && (sString[i] != ')'))
						{
							macroName += sString[i];
							i++;
						}
						// Names are always looked up in the application section.
						string substString = G2Application.Instance.GetOption("application", macroName);
						sResult += substString;
					}
					else
					{
						sResult += "$";
						sResult += sString[i];
					}
				}
				else
				{
					sResult += sString[i];
				}
			}
			return sResult;
		}
		
		public static string GetInvalidPath()
		{
			return "[invalid-path]";
        }

        /// <summary>
        /// The four query functions forward to static ResourceScanner methods and use no instance
        /// state, so they do not depend on scanner being set.
        /// </summary>
        static List<ResourceID> GetResourceChildren(ResourceID id)
        {
            return ResourceScanner.GetResourceChildren(id);
        }

        static List<ResourceID> GetReferencedResources(ResourceID id)
        {
            return ResourceScanner.GetReferencedResources(id);
        }

        static List<ResourceID> GetReferencingResources(ResourceID id)
        {
            return ResourceScanner.GetReferencingResources(id);
        }

        static Dictionary<string, string> GetResourceProperties(ResourceID id)
        {
            return ResourceScanner.GetResourceProperties(id);
        }

		/// <summary>
		/// Called by the scanner with the global ID. It translates that ID back to the site and the
		/// site's own monitor ID, then forwards the change by a remote call that does not wait for
		/// a return.
		/// </summary>
		private void ChangeMonitorCallback(int monitorID, ResourceChange change, ResourceID resource)
		{
			string siteName;
			
			int localMonitorID;
			
			// The lock serializes lookups here with the additions and removals made by the remote
			// monitor functions.
			lock(changeMonitorIDManager)
			{
				localMonitorID = changeMonitorIDManager.GetSiteMonitorID(monitorID, out siteName);
			}
			
			// A result of -1 means no mapping exists for the global ID, and the notification is
			// dropped.
			if(localMonitorID != -1)
			{
				Singleton<RemoteCallManager>.Instance.CallNoReturn(siteName, "OnResourceChange", localMonitorID, (int)change, resource);
			}
		}
		
		private void AddChangeMonitor(int monitorID)
		{
			int globalID;
			
			lock(changeMonitorIDManager)
			{
				// The caller's monitor ID is stored under a new global ID first, and that global
				// ID is then registered with the scanner outside the lock; this needs a non-null
				// scanner.
				globalID = changeMonitorIDManager.CreateGlobalID(RemoteCallManager.GetCallingSiteName(), monitorID);
			}
			
			scanner.AddChangeMonitor(globalID, ChangeMonitorCallback);
		}
		
		private void RemoveChangeMonitor(int monitorID)
		{
			string calledFrom = RemoteCallManager.GetCallingSiteName();
			int globalID;
			
			lock(changeMonitorIDManager)
			{
				// The global ID is read before the mapping is removed, so it is still available
				// below to unregister from the scanner.
				globalID = changeMonitorIDManager.GetGlobalID(calledFrom, monitorID);
				changeMonitorIDManager.RemoveLocalID(calledFrom, monitorID);
			}
			
			// -1 means this site never registered the given monitor ID.
			if(globalID == -1)
			{
				TraceSink.TraceError("ResourceScanner2", string.Format("RemoveChangeMonitor: Change monitor '{0}' does not exist for site '{1}'", monitorID, calledFrom));
				return;
			}
			
			scanner.RemoveChangeMonitor(globalID);
		}
		
		/// <summary>
		/// Retrieves the status of a resource from the source control system.
		/// </summary>
		private ResourceSourceControlStatus GetResourceSourceControlStatus(string filePath)
		{
			// A null or empty path returns the default status without consulting source control.
			if(string.IsNullOrEmpty(filePath))
			{
				return default(ResourceSourceControlStatus);
			}

			return SourceControlUtil.GetStatus(SourceControl.Instance, filePath);
		}

		/// <summary>
		/// The remaining functions share one pattern: a null or empty path returns false, and
		/// otherwise the single path is wrapped in an array for SourceControlUtil, whose result is
		/// returned.
		/// </summary>
		private bool AddResourceToSourceControl(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			return SourceControlUtil.AddToSourceControl(SourceControl.Instance, new []{filePath});
		}
		
		private bool CheckOut(string filePath, bool failIfNotLatest)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			// True passes FailIfNotLatest; false passes GetLatestIfNotLatest.
			GetLatestAction action = failIfNotLatest ? GetLatestAction.FailIfNotLatest : GetLatestAction.GetLatestIfNotLatest;
			return SourceControlUtil.CheckOut(SourceControl.Instance, new []{filePath}, action);
		}

		private bool GetLatest(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}
			return SourceControlUtil.GetLatest(SourceControl.Instance, new []{filePath});
		}
		
		private bool Revert(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			return SourceControlUtil.Revert(SourceControl.Instance, new []{filePath});
		}
		
		private bool RevertIfUnchanged(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			return SourceControlUtil.RevertIfUnchanged(SourceControl.Instance, new []{filePath});
		}
		
		private bool Delete(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			return SourceControlUtil.Delete(SourceControl.Instance, new []{filePath});
		}
		
		private bool Lock(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			return SourceControlUtil.Lock(SourceControl.Instance, new []{filePath});
		}
		
		private bool Unlock(string filePath)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			return SourceControlUtil.Unlock(SourceControl.Instance, new []{filePath});
		}
	}
}
