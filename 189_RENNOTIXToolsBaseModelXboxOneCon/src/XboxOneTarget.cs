/*
 * Represents one Xbox One dev kit and drives it by running XDK command-line tools as blocking
 * child processes with a ten-second limit. RefreshTargetInfo runs xbconnect against the kit's
 * address and sets the reachable flag that IsRunable, IsResetable and IsClaimable read. RunUnsafe
 * runs xbapp launch and forwards the tool's output to TTYOutput. Before the first successful
 * refresh, and after Dispose, the checks fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.ToolsBase.Model.XboxOneConsoleAutomation
{
	/// <summary>
	/// One Xbox One kit, driven through the XDK's command-line tools.
	/// </summary>
	public sealed class XboxOneTarget : ITarget, IDisposable
	{
		/// <summary>
		/// Quoted so a folder containing spaces stays one path.
		/// </summary>
		private const string XBAPP_PATH = "\"%DurangoXDK%\\bin\\xbapp.exe\"";
		private const int TIMEOUT_MS = 10000;

		private readonly XBoxOneEnumeratedDevice device;
		private TargetInfo cachedTargetInfo;
		/// <summary>
		/// Starts as Ready and is not changed here, so TargetStateChanged reports Ready.
		/// </summary>
		private TargetState state = TargetState.Ready;
		private bool reachable;
		private bool disposed;

		public XboxOneTarget(XBoxOneEnumeratedDevice device)
		{
			this.device = device;
			cachedTargetInfo = new TargetInfo(device.Name, TargetType.XboxOne, TargetClass.DevKit, Enumerable.Empty<ErrorMessage>());
		}

		public event TTYOutputHandler TTYOutput;
		public event TargetStateChangedHandler TargetStateChanged;
		public event TargetCrashedHandler TargetCrashed;

		public string ID
		{
			get { return device.Address.ToString(); }
		}

		public TargetInfo CachedTargetInfo
		{
			get { return cachedTargetInfo; }
		}

		/// <summary>
		/// Connects to the kit ("xbconnect &lt;address&gt;"); a kit that answers is Ready and gets
		/// its address as development adapter.
		/// </summary>
		public Result<bool, IEnumerable<ErrorMessage>> RefreshTargetInfo()
		{
			var lines = new List<string>();
			var result = ConsoleProcessRunner.RunBlocking(XBoxOneEnumeratedDevice.XBCONNECT_PATH, ID, TIMEOUT_MS, lines);
			var errors = new List<ErrorMessage>();

			// The kit counts as reachable only when the tool started and exited with 0; if it ran
			// but returned 1, the kit is unreachable and the tool's output becomes the error text.
			reachable = result.HasSucceeded && result.Payload == 0;
			if(!reachable)
			{
				errors.Add(new ErrorMessage(string.Format("Kit {0} does not answer: {1}", device, result.HasFailed ? result.Information.ToString() : string.Join(" ", lines)),
					new TargetOrigin(TargetType.XboxOne, ID, device.Name), Severity.Error));
			}

			var settings = new NetworkSettings(new[] { new NetworkSettings.Adapter(NetworkSettings.Adapter.Type.DEVELOPMENT, device.Address, System.Net.IPAddress.Parse("255.255.255.0")) });
			cachedTargetInfo = new TargetInfo(device.Name, TargetType.XboxOne, TargetClass.DevKit, settings, errors);

			// Copied to a local so an unsubscribe between the check and the call cannot leave it
			// null.
			var handler = TargetStateChanged;
			if(handler != null) { handler(state); }

			return Result.Success<bool, IEnumerable<ErrorMessage>>(reachable, errors);
		}

		/// <summary>
		/// Launches a deployed application on the kit ("xbapp launch /x:&lt;address&gt; app args").
		/// </summary>
		public Result<IProcess> RunUnsafe(string path, string cmdline)
		{
			var lines = new List<string>();
			var result = ConsoleProcessRunner.RunBlocking(XBAPP_PATH, string.Format("launch /x:{0} \"{1}\" {2}", ID, path, cmdline), TIMEOUT_MS, lines);

			var handler = TTYOutput;
			// Output is forwarded before the result is checked, so listeners see it on failure
			// too.
			if(handler != null) { lines.ForEach(line => handler(line)); }

			if(result.HasFailed)
			{
				return Result.Failure("Launching '{0}' on {1} FAILED: {2}", path, ID, result.Information);
			}
			if(result.Payload != 0)
			{
				return Result.Failure("Launching '{0}' on {1} FAILED: {2}", path, ID, string.Join(" ", lines));
			}
			// The returned process carries only the launched path.
			return Result.Success<IProcess>(new LaunchedApplication(path));
		}

		/// <summary>
		/// The XDK has no exclusive claim of a kit; the claim is held only in this process.
		/// </summary>
		public IDisposable ClaimUnsafe(ClaimMode mode)
		{
			// Both actions do nothing, so disposing the claim releases nothing on the kit.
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
			// Only sets the flag; no tool is run against the kit.
			disposed = true;
		}

		private sealed class LaunchedApplication : IProcess
		{
			public LaunchedApplication(string path)
			{
				Path = path;
			}

			public string Path { get; private set; }
		}
	}
}
