using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

namespace RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation
{
	/// <summary>
	/// The target manager for the Xbox One.
	/// </summary>
	public sealed class XboxOneTargetManager
		: Tools.G2Utility.DisposableSingleton<XboxOneTargetManager>, ConsoleAutomation.ITargetManager
	{
		#region Private Members

		/// <summary>
		/// The version of the XDK.
		/// </summary>
		private readonly Version sdkVersion;

		/// <summary>
		/// The lock object guarding the targets dictionary.
		/// </summary>
		private readonly object mutex = new object();

		/// <summary>
		/// The read only targets array that is swapped as needed.
		/// </summary>
		/// <remarks>This can be null, in which case <see cref="Targets"/> returns an empty sequence.</remarks>
		private ConsoleAutomation.ITarget[] readTargets;

		/// <summary>
		/// The targets that are being managed.
		/// </summary>
		private readonly Dictionary<XBoxOneEnumeratedDevice, ConsoleAutomation.ITarget> targets =
			new Dictionary<XBoxOneEnumeratedDevice, ConsoleAutomation.ITarget>();

		#endregion
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public XboxOneTargetManager()
		{
			// Stays false until every step in the try has finished, so the finally block disposes
			// the partly built manager only when construction throws; the exception still reaches
			// the caller.
			bool success = false;

			try
			{
				// Obtain the version of the XDK.
				sdkVersion = GetXDKVersion();

				success = true;
			}
			finally
			{
				// Cleanup if an exception was thrown...
				if(!success) { Dispose(); }
			}
		}

		#endregion
		#region ITargetManager

		/// <summary>
		/// Asks the XDK for the registered kits and keeps one target per kit: kits seen before keep
		/// their target, vanished kits are disposed. The kit list fails as a whole or not at all.
		/// </summary>
		public Tools.Base.Result<bool, IEnumerable<Base.Model.Errors.ErrorMessage>> RefreshTargets()
		{
			var errors = new List<Base.Model.Errors.ErrorMessage>();
			var devices = XBoxOneEnumeratedDevice.Enumerate();

			if(devices.HasFailed)
			{
				errors.Add(new Base.Model.Errors.ErrorMessage(devices.Information.ToString(),
					new ConsoleAutomation.TargetManagerOrigin(Type), Base.Model.Errors.Severity.Error));
				return Tools.Base.Result.Success<bool, IEnumerable<Base.Model.Errors.ErrorMessage>>(false, errors);
			}

			lock(mutex)
			{
				foreach(var gone in targets.Keys.Except(devices.Payload).ToList())
				{
					var target = targets[gone] as XboxOneTarget;
					targets.Remove(gone);
					if(target != null) { target.Dispose(); }
				}

				foreach(var device in devices.Payload.Where(d => !targets.ContainsKey(d)))
				{
					targets.Add(device, new XboxOneTarget(device));
				}

				readTargets = targets.Values.ToArray();
			}

			foreach(var target in readTargets)
			{
				var refreshed = target.RefreshTargetInfo();
				errors.AddRange(refreshed.Information ?? Enumerable.Empty<Base.Model.Errors.ErrorMessage>());
			}

			return Tools.Base.Result.Success<bool, IEnumerable<Base.Model.Errors.ErrorMessage>>(true, errors);
		}

		/// <summary>
		/// Gets the targets that are being managed.
		/// </summary>
		public IEnumerable<ConsoleAutomation.ITarget> Targets
		{
			get
			{
				// Obtain a local copy here in case the underlying backing array is swapped out...
				var localTargets = this.readTargets;

				return (localTargets ?? Enumerable.Empty<ConsoleAutomation.ITarget>());
			}
		}

		/// <summary>
		/// Gets the target type handled by this manager.
		/// </summary>
		public ConsoleAutomation.TargetType Type
		{
			get { return ConsoleAutomation.TargetType.XboxOne; }
		}

		/// <summary>
		/// Gets the API Version of the target manager.
		/// </summary>
		public string APIVersion
		{
			// A constructed manager always has sdkVersion set, because a failed version read
			// throws out of the constructor.
			get { return sdkVersion.ToString(); }
		}

		/// <summary>
		/// Gets the Version of the particular target manager doing the interfacing.
		/// </summary>
		public string TargetManagerVersion
		{
			// Reports the same installed XDK version as APIVersion.
			get { return APIVersion; }
		}

		/// <summary>
		/// Gets the options a user can specify to manage targets.
		/// </summary>
		/// <remarks>
		/// This is null as no options are available.
		/// </remarks>
		public object UserOptions
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the XDK version of the system.
		/// </summary>
		public Version XdkVersion
		{
			get { return sdkVersion; }
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Disposes all resources used by the target manager.
		/// </summary>
		/// <param name="disposing">true to dispose, false to abandon disposition.</param>
		/// <remarks>This method is internally thread safe.</remarks>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Disposal and clearing happen under the same lock that guards the dictionary.
				lock(mutex)
				{
					// Only targets of type XboxOneTarget are disposed here; any other ITarget in
					// the dictionary is just removed by the Clear below.
					foreach(var target in targets.Values.OfType<XboxOneTarget>())
					{
						target.Dispose();
					}

					targets.Clear();
				}
			}

			// Called for both true and false so the base class always finishes its own disposal.
			base.Dispose(disposing);
		}

		#endregion
		#region Helpers

		/// <summary>
		/// Gets the Xbox One XDK version.
		/// </summary>
		/// <returns>Returns the installed XDK version.</returns>
		private static Version GetXDKVersion()
		{
			// The path names the Wow6432Node branch directly, so the key is looked up there
			// whatever the bitness of the process.
			using(var root = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Durango XDK"))
			{
				// Ensure there is a specified XDK registry key...
				if(root == null)
				{
					throw new ConsoleAutomation.TargetManagerNotInstalledException(
						"Retrieving Xbox One XDK Version FAILED: Registry Key SOFTWARE\\Wow6432Node\\Microsoft\\Durango XDK not found. Is the XDK installed?");
				}

				// Get the version number of the installed XDK...
				var strXDKVersion = root.GetValue("InstallVersion") as String;
				// The "as String" cast also gives null when InstallVersion exists with a
				// non-string registry type, so that case is reported as a missing value too.
				if(strXDKVersion == null)
				{
					throw new ConsoleAutomation.TargetManagerNotInstalledException(
						"Retrieving Xbox One XDK Version FAILED: Registry Value InstallVersion not found on key SOFTWARE\\Wow6432Node\\Microsoft\\Durango XDK. Could someone have messed with the XDK installation?");
				}

				// Create the version object from the string in the registry...
				return new Version(strXDKVersion);
			}
		}

		#endregion
	}
}
