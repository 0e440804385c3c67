using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Microsoft.Win32;

namespace RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation
{
	/// <summary>
	/// The target manager for the PS4, on the Target Manager Server tools that PS4Util runs.
	/// </summary>
	public sealed class PS4TargetManager
		: Tools.G2Utility.DisposableSingleton<PS4TargetManager>, ConsoleAutomation.ITargetManager
	{
		/// <summary>
		/// Where the installed Target Manager's version is looked up (value InstallVersion).
		/// </summary>
		private const string TARGET_MANAGER_KEY = "SOFTWARE\\Wow6432Node\\SCE\\ORBIS Target Manager";

		private readonly Version targetManagerVersion;

		/// <summary>
		/// The lock object guarding the targets dictionary.
		/// </summary>
		private readonly object mutex = new object();

		/// <summary>
		/// The read only targets array that is swapped as needed; null until the first refresh.
		/// </summary>
		private ConsoleAutomation.ITarget[] readTargets;

		/// <summary>
		/// The targets that are being managed, by kit address.
		/// </summary>
		private readonly Dictionary<IPAddress, PS4Target> targets = new Dictionary<IPAddress, PS4Target>();

		public PS4TargetManager()
		{
			bool success = false;

			try
			{
				targetManagerVersion = GetTargetManagerVersion();

				success = true;
			}
			finally
			{
				if(!success) { Dispose(); }
			}
		}

		/// <summary>
		/// Asks the Target Manager for its kits and keeps one target per kit address: kits seen
		/// before keep their target, vanished kits are disposed.
		/// </summary>
		public Tools.Base.Result<bool, IEnumerable<Base.Model.Errors.ErrorMessage>> RefreshTargets()
		{
			var errors = new List<Base.Model.Errors.ErrorMessage>();
			var devices = PS4Util.EnumerateDevicesOnTargetManager().ToList();

			lock(mutex)
			{
				foreach(var gone in targets.Keys.Except(devices.Select(d => d.IpAddress)).ToList())
				{
					var target = targets[gone];
					targets.Remove(gone);
					target.Dispose();
				}

				foreach(var device in devices.Where(d => !targets.ContainsKey(d.IpAddress)))
				{
					targets.Add(device.IpAddress, new PS4Target(device));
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

		public IEnumerable<ConsoleAutomation.ITarget> Targets
		{
			get
			{
				var localTargets = this.readTargets;

				return (localTargets ?? Enumerable.Empty<ConsoleAutomation.ITarget>());
			}
		}

		public ConsoleAutomation.TargetType Type
		{
			get { return ConsoleAutomation.TargetType.PS4; }
		}

		public string APIVersion
		{
			get { return targetManagerVersion.ToString(); }
		}

		public string TargetManagerVersion
		{
			get { return APIVersion; }
		}

		/// <summary>
		/// This is null as no options are available.
		/// </summary>
		public object UserOptions
		{
			get { return null; }
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				lock(mutex)
				{
					foreach(var target in targets.Values)
					{
						target.Dispose();
					}

					targets.Clear();
				}
			}

			base.Dispose(disposing);
		}

		private static Version GetTargetManagerVersion()
		{
			using(var root = Registry.LocalMachine.OpenSubKey(TARGET_MANAGER_KEY))
			{
				if(root == null)
				{
					throw new ConsoleAutomation.TargetManagerNotInstalledException(
						"Retrieving PS4 Target Manager Version FAILED: Registry Key " + TARGET_MANAGER_KEY + " not found. Is the PS4 SDK installed?");
				}

				var strVersion = root.GetValue("InstallVersion") as String;
				if(strVersion == null)
				{
					throw new ConsoleAutomation.TargetManagerNotInstalledException(
						"Retrieving PS4 Target Manager Version FAILED: Registry Value InstallVersion not found on key " + TARGET_MANAGER_KEY + ".");
				}

				return new Version(strVersion);
			}
		}
	}
}
