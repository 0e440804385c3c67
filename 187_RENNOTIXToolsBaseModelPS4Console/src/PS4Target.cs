/*
 * Represents one PS4 dev kit found by the target manager and tracks whether it answered the last
 * refresh. RefreshTargetInfo asks PS4Util for the kit's network settings, rebuilds the cached info
 * and sets the reachable flag that IsRunable, IsResetable and IsClaimable report. Before the first
 * refresh, and after Dispose, those checks fail. Launching goes through PS4Util as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation
{
	/// <summary>
	/// One PS4 kit, driven through PS4Util.
	/// </summary>
	public sealed class PS4Target : ITarget, IDisposable
	{
		private readonly PS4EnumeratedDevice device;
		private TargetInfo cachedTargetInfo;
		/// <summary>
		/// Starts as Ready and is not changed here, so TargetStateChanged reports Ready.
		/// </summary>
		private TargetState state = TargetState.Ready;
		private bool reachable;
		private bool disposed;

		public PS4Target(PS4EnumeratedDevice device)
		{
			this.device = device;
			// Before any refresh the info holds only the kit name and no errors.
			cachedTargetInfo = new TargetInfo(device.DeviceName, TargetType.PS4, TargetClass.DevKit, Enumerable.Empty<ErrorMessage>());
		}

		public event TTYOutputHandler TTYOutput;
		public event TargetStateChangedHandler TargetStateChanged;
		public event TargetCrashedHandler TargetCrashed;

		public string ID
		{
			// The kit's address serves as its ID, the same address the manager keys its targets
			// by.
			get { return device.IpAddress.ToString(); }
		}

		public TargetInfo CachedTargetInfo
		{
			get { return cachedTargetInfo; }
		}

		/// <summary>
		/// Reads the kit's network settings; a kit that answers is Ready.
		/// </summary>
		public Result<bool, IEnumerable<ErrorMessage>> RefreshTargetInfo()
		{
			var settings = PS4Util.RetrieveNetworkSettings(device);
			var errors = new List<ErrorMessage>();

			// A failed query leaves the kit unreachable; the method still succeeds, returning
			// false with the error in its list.
			reachable = settings.HasSucceeded;
			if(reachable)
			{
				cachedTargetInfo = new TargetInfo(device.DeviceName, TargetType.PS4, TargetClass.DevKit, settings.Payload, errors);
			}
			else
			{
				errors.Add(new ErrorMessage(string.Format("Kit {0} ({1}) does not answer: {2}", device.DeviceName, ID, settings.Information),
					new TargetOrigin(TargetType.PS4, ID, device.DeviceName), Severity.Error));
				cachedTargetInfo = new TargetInfo(device.DeviceName, TargetType.PS4, TargetClass.DevKit, errors);
			}

			// Copied to a local so an unsubscribe between the check and the call cannot leave it
			// null.
			var handler = TargetStateChanged;
			if(handler != null) { handler(state); }

			return Result.Success<bool, IEnumerable<ErrorMessage>>(reachable, errors);
		}

		/// <summary>
		/// Starts the executable on the kit, which reads it from this machine.
		/// </summary>
		public Result<IProcess> RunUnsafe(string path, string cmdline)
		{
			var started = PS4Util.StartProcess(device.IpAddress, path, cmdline);

			if(started.HasFailed)
			{
				return Result.Failure(started.Information);
			}
			// The process keeps the properties PS4Util returned for it.
			return Result.Success<IProcess>(new LaunchedProcess(started.Payload));
		}

		/// <summary>
		/// The claim is held only in this process.
		/// </summary>
		public IDisposable ClaimUnsafe(ClaimMode mode)
		{
			// Both actions are empty, so claiming and releasing have no effect on the kit.
			return DisposableUtil.CreateDisposable(() => { }, () => { });
		}

		public VoidResult IsRunable
		{
			get { return IsReady(); }
		}

		public VoidResult IsResetable
		{
			get { return IsReady(); }
		}

		public VoidResult IsClaimable
		{
			get { return IsReady(); }
		}

		private VoidResult IsReady()
		{
			// Disposal is checked first, so a disposed kit reports it even while reachable.
			if(disposed)
			{
				return Result.Failure("The target is no longer managed.");
			}
			if(!reachable)
			{
				return Result.Failure("The kit does not answer.");
			}
			return Result.VoidSuccess();
		}

		public void Dispose()
		{
			// Only sets the flag; the kit is not contacted.
			disposed = true;
		}

		private sealed class LaunchedProcess : IProcess
		{
			public LaunchedProcess(PS4ProcessProperties properties)
			{
				Properties = properties;
			}

			public PS4ProcessProperties Properties { get; private set; }
		}
	}
}
